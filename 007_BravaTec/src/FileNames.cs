/*
 * Takes the front entry of a shared History list and rewrites its path through every rename entry
 * in that list. Later entries with the same path can override its action. It then removes the
 * entry from the list and, unless it is a delete, checks the disk to fill in an unknown type. The
 * list is held by reference, so each Get call consumes one entry from the caller's own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvreZa;
using System.Collections;
using System.IO;
using System.Diagnostics;

namespace BravaTec
{
    public class FileNames
    {
        private List<History> _historyList;
        private History current;
        
        /// <summary>
        /// Keeps the caller's list object itself, and Get removes entries from it.
        /// </summary>
        public FileNames(List<History> historyList)
        {

            this._historyList = historyList;
        }

        /// <summary>
        /// Returns null when the list is empty or its front entry is null; in that null case
        /// nothing is removed.
        /// </summary>
        public History Get()
        {
            if (this._historyList.Count == 0)
                return null;

            History h = this._historyList.ElementAt(0);
            
            if (h == null)
                return null;

            Hashtable filenames = new Hashtable();
            string result = Path.GetFullPath(h.filename);
            Path.GetDirectoryName(h.filename);

            foreach (History hist in this._historyList)
            {
                if (hist.action == "rename")
                {
                    // Only a leading path prefix is renamed: the old name itself or a path below it.
                    string rest = h.filename.StartsWith(hist.oldfilename, StringComparison.Ordinal) ? h.filename.Substring(hist.oldfilename.Length) : null;
                    // Example: with 'C:\a\b.txt' and a rename from 'C:\a' to 'C:\z', rest is
                    // '\b.txt' and the result is 'C:\z\b.txt'. 'C:\ab.txt' keeps its name because
                    // its rest does not start with a separator.
                    string resultReplace = (rest == "" || (rest != null && (rest[0] == '\\' || rest[0] == '/'))) ? hist.filename + rest : h.filename;

                    if (resultReplace != h.filename && hist != h)
                    {
                        h.filename = resultReplace;
                        System.Diagnostics.Debug.WriteLine("   2 RENAME FILE: - canBeApply: true " + hist.id + " " + hist.action + " " +
                                                           hist.filename + " " + hist.ffiletype + " " + hist.oldfilename + " "
                                                           );
                    }
                }

                // Entries are checked in list order against the path as already renamed, so the
                // last match wins; once the action becomes rename, later matches leave it
                // unchanged.
                if (h.filename == hist.filename && h.action != "rename")
                {
                    h.action = hist.action;
                }
            }

            this._historyList.RemoveAt(0);

            if(h.action != "delete")
                if (h.ffiletype == FTYPE.UNKNOWN) 
                {
                    // If the path is neither an existing file nor an existing folder, the type
                    // stays UNKNOWN.
                    if (File.Exists(h.filename))
                        h.ffiletype = FTYPE.FILE;
                    else
                        if (Directory.Exists(h.filename))
                            h.ffiletype = FTYPE.FOLDER;
                }

            this.current = h;

            return h;
        }

        private string getNewFullPathDirectory(String file)
        {
            String root = Path.GetPathRoot(file);
            String filename = file;
            String path = Path.GetDirectoryName(filename);
            return Path.GetPathRoot(file) + Path.GetDirectoryName(file) + @"\" + Path.GetFileName(file);
        }
    }
}
