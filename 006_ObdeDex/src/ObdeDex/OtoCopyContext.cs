/*
 * Resolves, on first use, the machine-wide data folder and from it the OtoCopy root folders plus
 * the per-user database and shared-memory folders named after the current user's SID. All of it
 * lives in static fields that each public getter fills by calling setProgramData while programData
 * is still null, so no call order is required. The Build methods create those folders. Two
 * maintenance methods move old .db files from the user's local application data into the per-user
 * database folder and delete database files whose numeric suffix no longer names a stored
 * configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObdeDex;

using System.IO;

using PelteVik;
using System.Security.Principal;

using System.Diagnostics;

using ElraRel;

using System.Text.RegularExpressions;

namespace ObdeDex
{
    public class OtoCopyContext
    {
        /// <summary>
        /// The two root paths are shared by all users; the two paths below them add the user's SID
        /// as a last folder.
        /// </summary>
        private static string _RootDirectoryDataBase;
        private static string _RootDirectoryShareMemory;
        private static string _DirectoryDataBase;
        private static string _DirectoryShareMemory;
        private static String programData = null;

        private static bool _debugDaemon = false;

        /// <summary>
        /// Takes the data folder from the ProgramData variable, then CommonApplicationData, then a
        /// fixed path, and derives all four folder paths from it. Example: with programData
        /// C:\ProgramData, the per-user database folder is
        /// C:\ProgramData\OtoCopy\Database\&lt;sid&gt;.
        /// </summary>
        private static void setProgramData()
        {
            if (programData == null) programData = Environment.GetEnvironmentVariable("ProgramData");
            if (programData == null) 
            {
                programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (programData == null) programData = "c:\\ProgramData";
            }
            Debug.WriteLine("programData:"+programData);
            _RootDirectoryDataBase = programData+"\\OtoCopy\\Database";
            _RootDirectoryShareMemory = programData + "\\OtoCopy";
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            // Mono does not implement WindowsIdentity.User: the account name stands for the SID.
            string sid = Type.GetType("Mono.Runtime") != null ? Environment.UserName : user.User.ToString();
            _DirectoryDataBase = programData + "\\OtoCopy\\Database\\" + sid;
            _DirectoryShareMemory = programData+ "\\OtoCopy\\" + sid;
            // The debug flag is read once, on the first lazy initialisation; creating or removing
            // the file later has no effect until the process restarts.
            _debugDaemon = File.Exists("c:\\MyTemp\\DebugDaemon.txt");
            Debug.WriteLine("_debugDaemon:" + _debugDaemon );
        }

        public static bool getDebugDaemon()
        {
            if (programData == null) setProgramData();
            return _debugDaemon;
        }

        public static string getProgramData()
        {
            if (programData == null) setProgramData();
            return programData;
        }

        public static string getDirectoryDataBase()
        {
            if (programData == null) setProgramData();
            return _DirectoryDataBase;
        }

        public static string getDirectoryShareMemory()
        {
            if (programData == null) setProgramData();
            return _DirectoryShareMemory;
        }

        /// <summary>
        /// Creates the two shared root folders. Failures are only written to the console, and
        /// callers get no result.
        /// </summary>
        public static void BuildRootShareMemoryDirectory()
        {
            try
            {
                if (programData == null) setProgramData();
                if (!Directory.Exists(_RootDirectoryDataBase)) Directory.CreateDirectory(_RootDirectoryDataBase);
                if (!Directory.Exists(_RootDirectoryShareMemory)) Directory.CreateDirectory(_RootDirectoryShareMemory);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error BuildRootShareMemoryDirectory " + e.Message);
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders, so this works even if
        /// BuildRootShareMemoryDirectory has not run. Returns false when either creation throws.
        /// </summary>
        public static bool BuildShareMemoryDirectory()
        {
            try
            {
                if (!Directory.Exists(getDirectoryDataBase())) Directory.CreateDirectory(getDirectoryDataBase());
                if (!Directory.Exists(getDirectoryShareMemory())) Directory.CreateDirectory(getDirectoryShareMemory());
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error BuildShareMemoryDirectory " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs only while the per-user folder has no ConfigurationV2.db. Each *.db file is copied,
        /// and its source is deleted only if the copy reports success. An exception stops the loop
        /// and leaves the remaining files where they were.
        /// </summary>
        public static void importDBFromLocalApplicationData()
        {
            try
            {
                SimpleCopy sc = new SimpleCopy();
                if (!File.Exists(getDirectoryDataBase() + "\\ConfigurationV2.db"))
                {
                    Debug.WriteLine("Search files in " + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ObdeDex");
                    List<string> files = SymeLio.MAGetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ObdeDex", "*.db");
                    foreach (String f in files)
                    {
                        Debug.WriteLine("Copy file " + f + " vers " + getDirectoryDataBase() + "\\" + Path.GetFileName(f));
                        bool b = sc.CopyFile(f, getDirectoryDataBase() + "\\" + Path.GetFileName(f));
                        if (b) sc.DeleteFile(f);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("importDBFromLocalApplicationData() " + e.Message);
            }
        }

        /// <summary>
        /// Deletes every *.db in the per-user database folder whose trailing number is not a key of
        /// the stored configurations. The two configuration databases are skipped by a
        /// case-insensitive name match.
        /// </summary>
        public static void cleanUnusedFiles()
        {
            try
            {
                SimpleCopy sc = new SimpleCopy();
                List<string> files = SymeLio.MAGetFiles(getDirectoryDataBase(), "*.db");
                ConfigurationDBV2 dbc = new ConfigurationDBV2();
                Hashtable cs = dbc.getConfigurations();
                foreach (String f in files)
                {
                    if (Path.GetFileName(f).ToLower().CompareTo("configurationv2.db") == 0
                    || Path.GetFileName(f).ToLower().CompareTo("configuration.db") == 0) continue;
                    // The pattern matches the whole path, so Replace leaves only the digits:
                    // ...\statistic-v3-12.db becomes 12. A name with no -digits suffix is left
                    // unchanged, so its full path serves as the id; that is not a key, and the
                    // file is deleted.
                    Regex re = new Regex(".+-(\\d+).db$");
                    String id = re.Replace(f, "$1");
                    if (!cs.ContainsKey(id))
                    {
                        Debug.WriteLine("Delete file " + f + " id<" + id + ">");
                        sc.DeleteFile(f);
                    }
                    else
                    {
                        Debug.WriteLine("KEEP file " + f + " id<" + id + ">");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("cleanUnusedFiles() " + e.Message);
            }
        }
    }
}
