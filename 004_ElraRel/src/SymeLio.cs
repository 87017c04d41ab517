/*
 * Resolves Windows shortcut files to their targets through the Shell32 COM automation object, and
 * collects files matching a pattern from a folder tree. Path accepts only names ending in ".lnk",
 * in any case, and returns its input unchanged on any failure. MAGetFiles recurses depth-first and
 * keeps an error message in a static field that getLastError reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;


namespace ElraRel
{
    public class SymeLio
    {
        public static bool IsShortcut(string path)
        {
            string directory = System.IO.Path.GetDirectoryName(path);
            string filename = System.IO.Path.GetFileName(path);

            // Creates the shell object from its class id and asks the folder for the item by name.
            // A missing item gives null, which is reported as not a link.
            Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));
            Shell32.Folder folder = shell.NameSpace(directory);
            Shell32.FolderItem folderItem = folder.ParseName(filename);
            if (folderItem != null)
            {
                return folderItem.IsLink;
            }

            return false;

        }
        
        public static string Path(string filename)
        {
            // Only names ending in ".lnk", ignoring case, are checked; other names, and shortcuts
            // that fail to resolve, are returned as given.
            Match test = Regex.Match(filename, @".+\.lnk$", RegexOptions.IgnoreCase);
            if (test.Success)
            {
                try
                {
                    if (IsShortcut(filename))
                    {
                        return ResolveShortcut(filename);
                    }
                }
                catch (Exception) { return filename; }
                
            }
            return filename;
        }

        /// <summary>
        /// Unlike IsShortcut, this does not check for null, so a missing item or a file that is not
        /// a link throws; Path catches that case.
        /// </summary>
        public static string ResolveShortcut(string path)
        {
            string directory = System.IO.Path.GetDirectoryName(path);
            string filename = System.IO.Path.GetFileName(path);

            Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));
            Shell32.Folder folder = shell.NameSpace(directory);
            Shell32.FolderItem folderItem = folder.ParseName(filename);
            Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;
            return link.Path;
        }



        /// <summary>
        /// Static and shared by every call, so it reflects only the most recent MAGetFiles run.
        /// </summary>
        private static string last_error = "";
        public static string getLastError()
        {
            return last_error;
        }
        /// <summary>
        /// Adds the top-level matches of a folder, then the results of each subfolder in the order
        /// Directory.GetDirectories returns them. If an exception occurs, the files gathered so far
        /// at that level are kept, and the rest of that level is skipped.
        /// </summary>
        public static List<string> MAGetFiles(string path, string pattern)
        {
            List<string> result = new List<string>();
            last_error = "";
            try
            {
                result.AddRange(Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly));

                var dirs = Directory.GetDirectories(path);
                foreach (var dir in dirs)
                {
                    // Each call clears last_error: an error from an earlier folder is kept.
                    string error = last_error;
                    result.AddRange(MAGetFiles(dir, pattern));
                    // An empty message after the child call means the subtree succeeded, so the
                    // earlier error is put back.
                    if (last_error == "") last_error = error;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Debug.WriteLine("Error ON PREPARE:" + e.InnerException + "/" + e.Message);
                last_error = e.Message;
            }
            catch (Exception e)
            {
                last_error = e.Message;
                Debug.WriteLine("Error ON PREPARE:" + e.InnerException + "/" + e.Message);
            }

            return result;
        }









    }
}
