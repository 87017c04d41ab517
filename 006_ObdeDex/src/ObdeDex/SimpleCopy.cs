/*
 * Deletes, copies and hashes files, creates directories, and compares or synchronizes a source
 * file with a destination. DeleteFile, CreateDirectory, CopyFile and the comparison first clear
 * the stored message and error category, then turn any exception into a false result and record
 * its message and category. Callers read these through getLastError and getLastTypeError after a
 * failure instead of catching. CompareFile fills a COMPARE_STATUS from size, UTC write time and
 * optionally MD5, and SynchronizeFile runs that comparison and copies the source over the
 * destination for the differences it acts on. The error fields belong to the instance, so each
 * call overwrites the previous call's.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace ObdeDex
{
    public class SimpleCopy
    {
        /// <summary>
        /// Category of the most recent failure, reset to NONE at the start of each operation that
        /// records errors.
        /// </summary>
        private ERRORTYPE lastError = ERRORTYPE.NONE;
        public enum ERRORTYPE { NONE, UNAUTHORIZED, FILE_NOT_FOUND, IOERROR, EXCEPTION, PATH_TOO_LONG, DESTINATION_PATH, SOURCE_PATH };
        /// <summary>
        /// An optional group of a dot and word characters, anchored at the end, so it matches the
        /// final extension, or the empty string at the end when there is none.
        /// </summary>
        private static readonly  Regex regexExtensionFile = new Regex(@"(\.\w+)?$");
        // Contains the last error
        private String errorCopy = "";
        /// <summary>
        /// Return the last error
        /// </summary>
        /// <returns></returns>
        public String getLastError()
        {
            return this.errorCopy;
        }

        /// <summary>
        /// Return the last type error
        /// </summary>
        /// <returns></returns>
        public SimpleCopy.ERRORTYPE getLastTypeError()
        {
            return this.lastError;
        }

        /// <summary>
        /// Reset the last error
        /// </summary>
        public void resetLastError()
        {
            // Clears only the message; getLastTypeError still returns the previous category.
            errorCopy = "";
        }

        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="sourceFile">file to delete</param>
        /// <returns>false if a problem occurs</returns>
        public bool DeleteFile(String sourceFile)
        {
            errorCopy = "";
            lastError = ERRORTYPE.NONE;
            bool result = false; 
            // FileNotFoundException and PathTooLongException derive from IOException, so they have
            // to be caught before it; C# rejects a catch clause that follows one for its base
            // type.
            try
            {
                // A file that is already absent is not an error: nothing is deleted and true is
                // returned.
                if (File.Exists(sourceFile)) File.Delete(sourceFile);
                result = true;
            }
            catch (UnauthorizedAccessException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.UNAUTHORIZED;
            }
            catch(FileNotFoundException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.FILE_NOT_FOUND;
            }
            catch (PathTooLongException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.PATH_TOO_LONG;
            }
            catch (IOException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.IOERROR;
            }
            catch (Exception e)
            {

                errorCopy = e.Message;
                lastError = ERRORTYPE.EXCEPTION;
            }
            return result; 

        }

        /// <summary>
        /// Replace the first occurence of search in text by replace. Only the first occurence
        /// is replaced
        /// </summary>
        /// <param name="text"></param>
        /// <param name="search"></param>
        /// <param name="replace"></param>
        /// <returns></returns>
        public static string ReplaceFirst(string text, string search, string replace)
        {
            // IndexOf with a string argument compares using the current culture. Example:
            // ("a-b-b", "b", "c") gives "a-c-b". An empty search is found at 0, so replace is put
            // in front of text.
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        public String getFileRenamed(String filename, String renameExtension)
        {
            try
            {
                // Inserts renameExtension before the final extension, or at the end when there is
                // none. For example, "a.txt" with "_old" gives "a_old.txt", "README" "README_old".
                String result = regexExtensionFile.Replace(filename, renameExtension + "$1", 1);
                return result;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception: SimpleCopy.cs getFileRename(" + filename + "," + renameExtension + ")" + e.Message);
            }

            // After an exception the name comes back unchanged, and nothing is recorded in the
            // error fields.
            return filename; 
        }

        public bool CreateDirectory(String destDir)
        {
            errorCopy = "";
            lastError = ERRORTYPE.NONE;
            bool result = false;
            try
            {
                // A directory that already exists counts as success.
                if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);
                result = true; 
            }
            catch (UnauthorizedAccessException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.UNAUTHORIZED;
            }
            catch (FileNotFoundException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.FILE_NOT_FOUND;
            }
            catch (PathTooLongException e)
            {
                lastError = ERRORTYPE.PATH_TOO_LONG;
                errorCopy = e.Message;
            }
            catch (IOException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.IOERROR;
            }
            catch (Exception e)
            {
                lastError = ERRORTYPE.EXCEPTION;
                errorCopy = e.Message;
            }
            return result; 
        }

        /// <summary>
        /// CopyFile from source file to dest file 
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <returns>true is copy was done sucessfully, false otherwise</returns>
        public bool CopyFile(String sourceFile, String destFile)
        {
            errorCopy = "";
            lastError = ERRORTYPE.NONE;
            bool result = false ;
            try
            {
                String dirTarget = Path.GetDirectoryName(destFile);
                // GetDirectoryName gives an empty string for a bare file name such as x.txt, in
                // which case the copy goes to the current directory and nothing is created; an
                // existing directory is left as it is.
                if (dirTarget != "") Directory.CreateDirectory(dirTarget);
                // The third argument lets an existing destination be overwritten.
                File.Copy(sourceFile, destFile, true);
                result = true;
            }
            catch (UnauthorizedAccessException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.UNAUTHORIZED;
            }
            catch (FileNotFoundException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.FILE_NOT_FOUND;
            }
            catch (PathTooLongException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.PATH_TOO_LONG;
            }
            catch (IOException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.IOERROR;
            }
            catch (Exception e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.EXCEPTION;
            }
            return result;

        }

        public String getMD5(String filename)
        {
            try
            {
                // The stream and the hash object are released in the finally block even when
                // hashing throws; the hex form is built only after that.
                var md5 = MD5.Create();
                var stream = File.OpenRead(filename);
                byte[] hash;
                try
                {
                    hash = md5.ComputeHash(stream);
                }
                finally
                {
                    stream.Close();
                    md5.Dispose();
                }

                // BitConverter gives pairs such as AB-CD; removing the dashes and lowering the
                // case yields 32 lowercase hex characters for MD5.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
            catch (System.Exception e)
            {
                Debug.WriteLine("Exception getMD5:" + e.Message);
            }

            // Any failure, such as an unreadable file, yields an empty string and only a debug
            // message; the error fields are left alone.
            return "";
        }

        /// <summary>
        /// maxDiffDate is a tolerance in seconds for a destination written later than the source;
        /// the MD5 form also hashes both files.
        /// </summary>
        public COMPARE_STATUS CompareMD5(String sourceFile, String destFile, double maxDiffDate)
        {
            return CompareFile(sourceFile, destFile, true, maxDiffDate);
        }
        
        public COMPARE_STATUS CompareFile(String sourceFile, String destFile, double maxDiffDate)
        {
            return CompareFile(sourceFile, destFile, false, maxDiffDate);
        }

        /// <summary>
        /// SynchronizeFile compares on size and time only, and SynchronizeFileMD5 adds the hash
        /// check. OwerwriteNewerFile decides whether a destination written later than the source
        /// gets replaced.
        /// </summary>
        public COMPARE_STATUS SynchronizeFile(String sourceFile, String destFile, bool OwerwriteNewerFile, double maxDiffDate)
        {
            return SynchronizeFile(sourceFile, destFile, false, OwerwriteNewerFile, maxDiffDate);
        }

        public COMPARE_STATUS SynchronizeFileMD5(String sourceFile, String destFile, bool OwerwriteNewerFile, double maxDiffDate)
        {
            return SynchronizeFile(sourceFile, destFile, true, OwerwriteNewerFile, maxDiffDate);
        }

        /// <summary>
        /// Runs the comparison, then acts on the first flag set, checked in this order: missing
        /// destination, OLDER, NEWER, DIFF_SIZE, DIFF_MD5. Only one branch runs, so OLDER with
        /// DIFF_SIZE is handled as OLDER.
        /// </summary>
        private COMPARE_STATUS SynchronizeFile(String sourceFile, String destFile, bool checkMD5, bool OwerwriteNewerFile, double maxDiffDate)
        {
            COMPARE_STATUS status = this.CompareFile(sourceFile, destFile, checkMD5, maxDiffDate);
            // Clears the message from the comparison; status.last_error keeps it, and a failed copy
            // adds its own.
            resetLastError();
            bool localResult = false; 
            if ((status.status & (int)COMPARE_STATUS.STATUS.DESTINATION_NOT_EXIST) == (int)COMPARE_STATUS.STATUS.DESTINATION_NOT_EXIST)
            {
                localResult = this.CopyFile(sourceFile, destFile);
            }
            else if ((status.status & (int)COMPARE_STATUS.STATUS.OLDER) == (int)COMPARE_STATUS.STATUS.OLDER)
            {
                if (OwerwriteNewerFile)
                {
                    localResult = this.CopyFile(sourceFile, destFile);
                }
                else
                {
                    // With overwriting off, the status is reduced to exactly OLDER, dropping OK
                    // and any DIFF bits, and the method returns with status_synchro still UNKNOWN
                    // and no copy made.
                    status.status = (int) COMPARE_STATUS.STATUS.OLDER;
                    return status;
                }
            }
            else if ((status.status & (int)COMPARE_STATUS.STATUS.NEWER) == (int)COMPARE_STATUS.STATUS.NEWER)
            {
                localResult = this.CopyFile(sourceFile, destFile);
            }
            else if ((status.status & (int)COMPARE_STATUS.STATUS.DIFF_SIZE) == (int)COMPARE_STATUS.STATUS.DIFF_SIZE)
            {
                localResult = this.CopyFile(sourceFile, destFile);
            }
            else if ((status.status & (int)COMPARE_STATUS.STATUS.DIFF_MD5) == (int)COMPARE_STATUS.STATUS.DIFF_MD5)
            {
                localResult = this.CopyFile(sourceFile, destFile);
            }
            // status_synchro becomes SYNCHRONIZED only after a successful copy. When status is
            // plain OK no branch runs, so it stays UNKNOWN, and last_error gets an empty string
            // appended.
            if (localResult)
            {
                status.status_synchro = (int)COMPARE_STATUS.STATUS.SYNCHRONIZED;
            }
            else status.last_error += this.getLastError();
            return status;
        }


        /// <summary>
        /// Fills a COMPARE_STATUS for the pair, OR-ing one bit per difference onto OK. The source
        /// must exist, since its length is read first. Exceptions are recorded in the error fields
        /// and in last_error instead of escaping.
        /// </summary>
        private COMPARE_STATUS CompareFile(String sourceFile, String destFile, bool checkMD5, double maxDiffDate )
        {
            errorCopy = "";
            
            COMPARE_STATUS result = new COMPARE_STATUS();
            lastError = ERRORTYPE.NONE;
            result.file_source = sourceFile;
            result.file_compared = destFile;
            try
            {
                
                FileInfo finfo       = new FileInfo(sourceFile);
                result.date_source = finfo.LastWriteTimeUtc;
                // FileInfo.Length throws FileNotFoundException for a missing source, and the
                // handler below records it.
                result.length_source = finfo.Length;
                // The file on destination don't exist
                if (!File.Exists(destFile))
                {
                    // Returns at once with OK|DESTINATION_NOT_EXIST, 0x06, while date_compared and
                    // length_compared keep their defaults.
                    result.status = result.status | (int)COMPARE_STATUS.STATUS.DESTINATION_NOT_EXIST;
                    return result;
                }
                bool anError = false;
                FileInfo finfoDest     = new FileInfo(destFile);
                result.date_compared    = finfoDest.LastWriteTimeUtc;
                result.length_compared = finfoDest.Length;
                // The length are not the same
                if (result.length_compared != result.length_source)
                {
                    result.status = result.status |  (int)COMPARE_STATUS.STATUS.DIFF_SIZE;
                    anError = true;
                }
                // utc time is in second
                double diff   = (finfoDest.LastWriteTimeUtc - finfo.LastWriteTimeUtc).TotalSeconds;
                // diff is destination time minus source time. With maxDiffDate 2, a destination 3
                // s later sets OLDER, one 1.5 s later sets nothing, and one 0.1 s earlier sets
                // NEWER, since only later times get the tolerance.
                if (diff > maxDiffDate)
                {
                    result.status = result.status |  (int)COMPARE_STATUS.STATUS.OLDER;
                    anError = true; 
                }
                if (diff<0)
                {
                    result.status = result.status | (int)COMPARE_STATUS.STATUS.NEWER;
                    anError = true;
                }

                if (checkMD5)
                {
                    // Both files are hashed in full, and any difference between the hex strings
                    // sets DIFF_MD5.
                    result.md5_source = this.getMD5(sourceFile);
                    result.md5_compared = this.getMD5(destFile);
                    if (result.md5_compared.CompareTo(result.md5_source) != 0 )
                    {
                        result.status = result.status | (int)COMPARE_STATUS.STATUS.DIFF_MD5;
                        anError = true;
                    }
                }

                // Several bits can be set at once, such as DIFF_SIZE with NEWER; the line setting
                // OK is reached only when none is.
                if (anError) return result;
                result.status = (int) COMPARE_STATUS.STATUS.OK;
                return result;
                        
            }
            catch (UnauthorizedAccessException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.UNAUTHORIZED;
            }
            catch (FileNotFoundException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.FILE_NOT_FOUND;
            }
            catch (PathTooLongException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.PATH_TOO_LONG;
            }
            catch (IOException e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.IOERROR;
            }
            catch (Exception e)
            {
                errorCopy = e.Message;
                lastError = ERRORTYPE.EXCEPTION;
            }

            // After an exception the status is still OK with no difference bits set; the message
            // is in last_error.
            result.last_error = errorCopy;
            return result;
            
        }

    }

}
