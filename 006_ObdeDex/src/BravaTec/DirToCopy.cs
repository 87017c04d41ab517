/*
 * Locates where a configuration's copy folder currently is by looking for a hidden marker file
 * named after the configuration id, and creates or removes that marker. findDrive checks each
 * drive root for the marker under folder_to_copy with its drive letter stripped, so the folder is
 * still found after a removable drive changes letter; network paths and the literal configured
 * path are handled separately. exist and findPath check the configured path first and fall back to
 * the drive scan, while createID and deleteID write and remove the marker. The error field is
 * cleared by these calls and collects exception messages for getLastError.
 */
using ElraRel;
using SyvoZa;
using System;
using System.Diagnostics;
using System.Linq;
using ObdeDex;
using System.Text.RegularExpressions;
using System.IO;

namespace BravaTec
{
    /// <summary>
    /// Result of a drive search: drive is a root such as "F:\" or empty for network and direct
    /// hits, folder is the resolved copy folder, and the fields stay null when nothing is found.
    /// </summary>
    public class DriveToCopy
    {
        public String folder = null;
        public String drive = null;
        public String volume_name = null;
    }

    public class DirToCopy
    {
        private bool debug = false;
        ConfigurationV2 _configuration;
        public DirToCopy(ConfigurationV2 configuration)
        {
            _configuration = configuration;
        }
        /// <summary>
        /// Strips everything up to the last colon, e.g. "E:\backup" becomes "\backup", leaving a
        /// path that can be appended to another drive root.
        /// </summary>
        public static String cleanDrive(String folder)
        {
             return regex_drive.Replace(folder,"");
        }

        /// <summary>
        /// True for paths starting with one or more backslashes, such as "\\server\share"; a null
        /// folder makes IsMatch throw and ends up as false.
        /// </summary>
        public static bool isNetworkFolder(string folder)
        {
            try
            {
               var r = regex_network.IsMatch(folder);
                return r;
            }
            catch (Exception e)
            {
            }
            return false;
        }


        /// <summary>
        /// Returns the absolute, normalized path, or null for null input or a path GetFullPath
        /// rejects.
        /// </summary>
        public static String cleanPath(String folder)
        {
            if (folder == null) return null;
            try
            {
                return Path.GetFullPath(folder);
            }
            catch (Exception e)
            {
            }
            return null;
        }

        static private Regex regex_drive = new Regex("^.+:");
        static private Regex regex_slash = new Regex("\\\\+");

        static private Regex regex_network = new Regex("^\\\\+");

        

        String error = "";
        public String getLastError()
        {
            return error;
        }
        public DriveToCopy findDrive()
        {
            return findDrive(true);
        }
        public DriveToCopy findUsbDrive()
        {
            return findDrive(false);
        }

        /// <summary>
        /// With forThatConfiguration true it looks for the marker file on each drive; with false it
        /// returns the first removable or network drive other than the drive of folder_to_save. An
        /// empty id stops the marker search at once with an all-null result.
        /// </summary>
        private DriveToCopy findDrive(bool forThatConfiguration)
        {
            error = "";
            DriveInfo[] allDrives = DriveInfo.GetDrives();   
            DriveToCopy dtoc = new DriveToCopy();
            // Example: folder_to_copy "E:\backup" and id "abc" give "\backup\abc", which is tested
            // below as each drive root plus that text.
            String searchedDrive = cleanDrive(_configuration.folder_to_copy + @"\" + _configuration.id);
            if (forThatConfiguration && (_configuration.id.CompareTo("") == 0) )
            {
                return dtoc;
            }

            // Si c'est un répertoire réseau on vérifie qu'il est actif
            if (isNetworkFolder(_configuration.folder_to_copy))
            {
                // A network folder is not looked for on the drives; if it is unreachable the
                // result stays all null.
                if (System.IO.Directory.Exists(_configuration.folder_to_copy))
                {               
                    dtoc.drive = "";
                    dtoc.folder = _configuration.folder_to_copy;
                    dtoc.volume_name = "Network";
                }
                return dtoc;
            }

            foreach (DriveInfo d in allDrives)
            {
                // A drive that is not ready can throw, for example when its volume label is read;
                // the catch logs it and the loop moves on to the next drive.
                try { 
                    if (forThatConfiguration) { 
                        if (System.IO.File.Exists(d.Name + searchedDrive))
                        {
                            dtoc.drive = d.Name;
                            dtoc.folder = d.Name + cleanDrive(_configuration.folder_to_copy);
                            dtoc.volume_name = d.VolumeLabel;
                            // Joining the root "F:\" with "\backup" doubles the separator;
                            // cleanPath normalizes it.
                            dtoc.folder = cleanPath(dtoc.folder);
                            MADebug.WriteLine(debug, "OK FOUND");
                            MADebug.WriteLine(debug, this + " Drive: " + dtoc.drive);
                            MADebug.WriteLine(debug, this + " Folder: " + dtoc.folder);
                            return dtoc;
                        }
                    }
                    else
                    {
                        if (_configuration.folder_to_save.Length > 3)
                        {
                            // Takes the root of the save folder, e.g. "c:\data" gives "C:\", to
                            // compare with DriveInfo.Name so the drive of the save folder is
                            // skipped.
                            String drive = _configuration.folder_to_save.Substring(0, 3).ToUpper();
                            if (drive.CompareTo(d.Name) != 0)
                            {
                                if ((d.DriveType == DriveType.Removable) || (d.DriveType == DriveType.Network))
                                {
                                    dtoc.drive = d.Name;
                                    dtoc.folder = "";
                                    dtoc.volume_name = d.VolumeLabel;
                                    return dtoc;

                                }

                            }

                        }
                    }

                } catch (Exception e)
                {
                    Debug.WriteLine(this + " findDrive()"+ e.Message);
                }
            }
            // On cherche le chemin le plus simple
             searchedDrive = _configuration.folder_to_copy + @"\" + _configuration.id;
            // Reached in both modes when the scan found nothing: the configured path is tried as
            // written, without normalization, and the volume label is unknown.
            if (File.Exists(searchedDrive))
            {
                dtoc.drive = "";
                dtoc.folder = _configuration.folder_to_copy ;
                dtoc.volume_name = "???";
                MADebug.WriteLine(debug, "OK FOUND");
                MADebug.WriteLine(debug, this + " Drive: " + dtoc.drive);
                MADebug.WriteLine(debug, this + " Folder: " + dtoc.folder);
                return dtoc;
            }

                return dtoc;
        }

        /// <summary>
        /// Uses the folder that exist() stores when the configured marker is present; otherwise
        /// returns the scanned folder, or null when none was found, since cleanPath passes null
        /// through.
        /// </summary>
        public String findPath()
        {
            if (exist())
                return folder;
            DriveToCopy dtoc = findDrive();
            return cleanPath(dtoc.folder);
        }

        /// <summary>
        /// Replaces any existing marker with a new empty hidden file in folder_to_copy; returns
        /// false, with the message in error, when the id is empty or the write fails.
        /// </summary>
        public bool createID()
        {
            bool result = false;
            error = "";
            try
            {
                
                if (_configuration.id.CompareTo("") == 0)
                {
                    MADebug.WriteLine(debug, this + "CreatID configuration à id à '' ?");
                    return result;
                }

                String fileRemoveableDrive = _configuration.folder_to_copy + @"\" + _configuration.id;
                if (File.Exists(fileRemoveableDrive))
                    File.Delete(fileRemoveableDrive);

                FileStream f = File.Create(fileRemoveableDrive);
                f.Close();
                File.SetAttributes(fileRemoveableDrive, File.GetAttributes(fileRemoveableDrive) | FileAttributes.Hidden);
                result = true;

            } catch (System.IO.IOException e)
            {
                error += e.Message;
                Debug.WriteLine("createID()" + e.Message);
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine("createID()" + e.Message);
            }
            return result;

        }

        public bool deleteID()
        {
            error = "";
            bool result = false;
            try {
                
                String fileRemoveableDrive = _configuration.folder_to_copy + @"\" + _configuration.id;
                if (_configuration.id.CompareTo("") == 0)
                {
                    MADebug.WriteLine(debug, this + "deleteID configuration à id à '' ?");
                    return result;
                }
                if (File.Exists(fileRemoveableDrive))
                    File.Delete(fileRemoveableDrive);

               // The configured marker is already gone, so exist() inside findPath fails and the
               // drive scan looks for a marker under another drive letter; exist() also clears
               // error.
               fileRemoveableDrive = findPath();
                if (fileRemoveableDrive != null )
                    File.Delete(fileRemoveableDrive + @"\" + _configuration.id);

                result = true;

            } catch (System.IO.IOException e)
            {
                error += e.Message;
                Debug.WriteLine("deleteID()" + e.Message);
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine("deleteID()"+ e.Message);
            }

                return result;
        }
        /// <summary>
        /// Set only by exist(), to the normalized copy folder when its marker was found, and read
        /// by findPath.
        /// </summary>
        String folder = null;
        /// <summary>
        /// True only when folder_to_copy exists and contains the marker file named after the id.
        /// </summary>
        public bool exist()
        {
            bool result = false;
            error = "";
            folder = null;
            try
            {
                // Si on est pas en mode d'exploitation on sort aussitôt
                if (_configuration.id.CompareTo("") == 0)
                {
                    return result;
                }


                    if (Directory.Exists(_configuration.folder_to_copy))
                    {
                        if (File.Exists(_configuration.folder_to_copy + @"\" + _configuration.id))
                        {
                            result = true;
                            folder = cleanPath(_configuration.folder_to_copy);
                        }

                    }

            }
            catch (Exception e)
            {
                error += e.Message;
            }
            return result;

        }

        /// <summary>
        /// Sets the working directory to the folder of the executable path in argument zero, e.g.
        /// "C:\app\prog.exe" gives "C:\app"; a bare name without a backslash leaves ".".
        /// </summary>
        public static void changeCurrentDir()
        {
            string[] allArgs = Environment.GetCommandLineArgs();
            var a = allArgs[0];
            String s = ".";
            if (allArgs[0].Contains('\\'))
            {
                s = a.Substring(0, a.LastIndexOf('\\'));
            }
            Environment.CurrentDirectory = s;

        }

    }
}
