/*
 * Decides, for each history entry, whether it may be saved, listed, applied, compared or
 * synchronized for one configuration. The constructor turns the comma-separated wildcard lists
 * extensions_to_save and extensions_to_ignore into case-insensitive path regexes and records any
 * that fail to compile. The canBe methods then combine those patterns with the hidden-file option,
 * the size limit max_size in megabytes, a list of temporary folders and a tolerance on write-time
 * differences. The apply, compare and synchronize checks answer false when the file cannot be
 * read.
 */
using ElraRel;
using EvreZa;
using SyvoZa;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics;
using BravaTec;
using System.IO;


namespace ObdeDex
{
    /// <summary>
    /// Base type that gives access to the configuration and its id.
    /// </summary>
    public class IDconfiguration
    {
        public ConfigurationV2 _configuration = null;
        public string getId()
        {
            return _configuration.id;
        }

       
    } 

    public class Eligible : IDconfiguration
    {
        private bool debug = false;


        List<Regex> regex_extensions_to_ignore = new List<Regex>();
        List<Regex> regex_extensions_to_save = new List<Regex>();

        string badExpressions = "";
        private bool _dealHiddenFile = false;
        private double _maxDiffDate = 0;

        public Eligible(ConfigurationV2 configuration,bool dealHiddenFile,double maxDiffDate)
        {

            _configuration = configuration;
            _dealHiddenFile = dealHiddenFile;
            _maxDiffDate = maxDiffDate;

            // On supprime les espaces !!
            badExpressions = "";
            string[] array = configuration.extensions_to_save.Split(',');
            // on consideres que l'expression est un regex!!!!!
            for (int i = 0; i < array.Length; i++)
            {
                string tmp = array[i];
                string real = "";
                try
                {

                    // Converts a wildcard into a regex that follows a slash or backslash: "." is
                    // escaped, "?" becomes any one character, "*" any run, and spaces are dropped.
                    // With the suffix below, "*.tmp" becomes "[\\/].*\.tmp($|[\\/].+)", which
                    // matches "C:\a\b.tmp" and also "C:\x.tmp\y", so a matching folder covers
                    // everything under it.
                    real = "[\\\\/]" + tmp.Replace(".", "\\.").Replace("?", ".").Replace("*", ".*").Replace(" ", "");
                     
                    // $  fin de chaine
                    // + suivit d'un ou plusieurs 
                    // . N'importe quoi
                    Regex r = new Regex(real + "($|[\\\\/].+)", RegexOptions.IgnoreCase);
                    regex_extensions_to_save.Add(r);
                }
                catch (Exception e)
                {
                    // A pattern that Regex rejects, such as one with an unclosed "[", is skipped
                    // and its converted text is recorded with a trailing " ,".
                    badExpressions = badExpressions + real + " ,";
                }

            }

            // On supprime les espaces !!
            array = configuration.extensions_to_ignore.Split(',');
            for (int i = 0; i < array.Length; i++)
            {
                string tmp = array[i];
                string real = "";
                try
                {
                    real = "[\\\\/]" + tmp.Replace(".", "\\.").Replace("?", ".").Replace("*", ".*").Replace(" ", "");
                    // $  fin de chaine
                    // + suivit d'un ou plusieurs 
                    // . N'importe quoi
                    Regex r = new Regex(real + "($|[\\\\/].+)", RegexOptions.IgnoreCase);
                    
                    regex_extensions_to_ignore.Add(r);
                }
                catch (Exception e)
                {
                    badExpressions = badExpressions + real + " ,";
                    MADebug.WriteLine(debug, "badExpressions " + real);

                }

            }
        }
        public String getBadExpressions()
        {
            return badExpressions;
        }


        /// <summary>
        /// Order matters: an ignore list of "*.*" blocks everything, then any ignore match, then
        /// hidden files unless dealHiddenFile is set; only after that does an empty or "*.*" save
        /// list accept all, otherwise a save pattern must match. A null fileInfo skips the hidden
        /// check.
        /// </summary>
        public bool canBeSaveHistory(History history, FileInfo fileInfo)
        {
            // Si il y a interdiction de sauvegarder cela veux dire qu'on ne doit rien sauvegarder
            if ((_configuration.extensions_to_ignore.CompareTo("*.*") == 0) ) return false;

            foreach (Regex r in regex_extensions_to_ignore)
            {
                if (r.Match(history.filename).Success)
                {
                    return false;
                }
            }

            if (fileInfo != null)
            {
                if ( !_dealHiddenFile)
                {
                    if (fileInfo.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        return false;
                    }
                }

            }


            // Si il n'y a pas de filtre on peux sauvegarder 
            if ((_configuration.extensions_to_save.CompareTo("*.*") == 0) || (_configuration.extensions_to_save.CompareTo("") == 0)) return true;

            foreach (Regex r in regex_extensions_to_save)
            {
                if (r.Match(history.filename).Success)
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Patterns for the local and roaming application data folders and TEMP, built on first use
        /// and shared by all instances.
        /// </summary>
        static List<Regex> varTemp = null;

        public static bool IsTemporaryFile(History history)
        {
            if (varTemp == null)
            {
                List<Regex> list = new List<Regex>();

                // recuperer le repertoire temporaire de window
                String orgPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                if (orgPath != null)
                {
                    // Backslashes become "@" in both the folder and the tested name so they are
                    // not read as regex escapes; ".+" needs at least one character after the
                    // prefix.
                    list.Add(new Regex("^" + orgPath.Replace("\\", "@") + ".+", RegexOptions.IgnoreCase));
                }
                orgPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                if (orgPath != null)
                {
                    list.Add(new Regex("^" + orgPath.Replace("\\", "@") + ".+", RegexOptions.IgnoreCase));
                }

                orgPath = System.Environment.GetEnvironmentVariable("TEMP");
                if (orgPath != null)
                {
                    list.Add(new Regex("^" + orgPath.Replace("\\", "@") + ".+", RegexOptions.IgnoreCase));
                }
                varTemp = list;
            }

            foreach (Regex r in varTemp)
            {
                // The appended "@" lets the folder itself match, since the folder path plus "@"
                // satisfies ".+".
                Match msg2 = r.Match(history.filename.Replace("\\", "@") + "@");
                if (msg2.Success)
                {
                    return true;
                }
            }

            return false;
        }


        public bool canBeListHistory(History history)
        {
            if (IsTemporaryFile(history)) return false;

            return true;
        }

        /// <summary>
        /// Deletions and renames are always applied, as are folders; files pass when their size in
        /// whole megabytes is within max_size, and a missing or unreadable file is refused.
        /// </summary>
        public bool canBeApplyHistory(History history)
        {
            if ((history.action.CompareTo("delete") == 0) 
                || (history.action.CompareTo("rename") == 0)
                ) return true;

         
            try
            {
                if (history.ffiletype == FTYPE.FOLDER)
                {
                    return true;
                }

                FileInfo fileInfo = new FileInfo(history.filename);
                // Integer division truncates: 11,000,000 bytes gives 10, so the file passes a
                // max_size of 10.
                if (fileInfo.Length / 1024 / 1024 > _configuration.max_size)
                {
                    return false;
                }

                return true;
              
            }
            catch (FileNotFoundException e)
            {
                return false;
            } catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Only "compare" entries on existing files within the size limit qualify; directories and
        /// unreadable paths give false.
        /// </summary>
        public bool canBeCompareHistory(History history)
        {
            
            try
            {
                if (history.changetype.CompareTo("compare") != 0) return false;

                if (Directory.Exists(history.filename))
                {
                    return false;
                }

                FileInfo fileInfo = new FileInfo(history.filename);
                if (fileInfo.Length / 1024 / 1024 > _configuration.max_size)
                {
                    return false;
                }


                return true;
            }
            catch (FileNotFoundException e)
            {
                MADebug.WriteLine(debug, "EX1:" + history.filename);
                return false;
            }
            catch (Exception e)
            {
                MADebug.WriteLine(debug, "EX2:" + history.filename);
                return false;
            }

        }




        /// <summary>
        /// Accepts "synchronize" and "compare" entries on files within the size limit. A missing
        /// target is always copied; otherwise diffSeconde is the target write time minus the source
        /// write time.
        /// </summary>
        public bool canBeSynchronizeHistory(History history, String newFullPath)
        {
            try
            {
                if ((history.changetype.CompareTo("synchronize") != 0)
                  && (history.changetype.CompareTo("compare") != 0)) return false;

                // Il faut que ce soit pas un répertoire
                if (System.IO.Directory.Exists(history.filename))
                {
                    return false;
                }

                FileInfo fileInfo = new FileInfo(history.filename);
                if (fileInfo.Length / 1024 / 1024 > _configuration.max_size)
                {
                    return false;
                }

                if (!System.IO.File.Exists(newFullPath)) return true;
                FileInfo newFileInfo = new FileInfo(newFullPath);


                Debug.WriteLine(this + " canBeApplyHistory:" + history.filename  + " " + fileInfo.LastWriteTimeUtc + " " + newFileInfo.LastWriteTimeUtc + " ? " + newFileInfo.LastWriteTimeUtc.CompareTo(fileInfo.LastWriteTimeUtc));
                double diffSeconde = (newFileInfo.LastWriteTimeUtc - fileInfo.LastWriteTimeUtc).TotalSeconds;
                // With a tolerance set, a target that is newer by 0 to _maxDiffDate seconds is
                // kept: with 2, a target 1.5 s newer gives false, while one 5 s newer or 1 s older
                // gives true. Without a tolerance only identical times skip the copy.
                if (_maxDiffDate != 0)
                {
                    if (diffSeconde >= 0 && diffSeconde <= _maxDiffDate)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                } 
                if (diffSeconde == 0)
                {
                    return false;
                }



                return true;
            }
            catch (FileNotFoundException e)
            {
                MADebug.WriteLine(debug, "EX1:" + history.filename);
                return false;
            }
            catch (Exception e)
            {
                MADebug.WriteLine(debug, "EX2:" + history.filename);
                return false;
            }

        }
    }
}
