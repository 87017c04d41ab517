/*
 * Loads text from a file or from a string, line by line, into an index keyed by line text. When
 * IGNORE_WHITE_SPACE is set, the key is the whitespace-collapsed text instead. Each key maps to
 * the ascending list of zero-based line numbers where that text occurs. Loading records the widest
 * line, counting each tab as TAB_LENGTH extra characters, and stops with an exception past MAXSIZE
 * kilo-characters. After a load the index is copied to hlines_save. Comparison code consumes
 * entries with firstLine and setLineAsUsed, and ReLoadBeforeCompare restores them from the copy
 * before each new pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

// Classe qui permet de comparer deux fichiers
namespace DiffFile
{
	public class CmpFile
	{
		
		// taille max d'un fichier chargé, afin de ne pas consommer trop de mémoire
		public const int MAXSIZE = 120; //KO

		/// <summary>
		/// Holds both the count of stored lines and the number that the next stored line will
		/// receive.
		/// </summary>
		public int nbLine = 0;
        /// <summary>
        /// Width of the widest line seen: its length plus TAB_LENGTH for each tab.
        /// </summary>
        public int maxLength = 0;

        //Hashtable qui stocke la clé [valeur de la ligne] et la répétition de cette ligne dans un liste
		public Hashtable hlines = new Hashtable();
		/// <summary>
		/// Snapshot of hlines taken at the end of a load, used to restore the consumed lists.
		/// </summary>
		public Hashtable hlines_save = new Hashtable();
        //liste des lignes dans l'ordre qu'elles apparaissent dans le fichier
		public List<string> lines = new List<string>();
        /// <summary>
        /// Holds the whitespace-collapsed text when whitespace is ignored; otherwise it becomes the
        /// same list object as lines.
        /// </summary>
        public List<string> cmp_lines = new List<string>();
        /// <summary>
        /// Returned by firstLine once every occurrence of a key has been removed.
        /// </summary>
        public const int ALREADY_USED = -2;
        /// <summary>
        /// Static, so it applies to every instance; it is read when lines are stored, so it must be
        /// set before loading.
        /// </summary>
        public static bool IGNORE_WHITE_SPACE = false;

        private Regex regex_count_tabulation = new Regex(@"\t", RegexOptions.Compiled | RegexOptions.Multiline);
        private Regex regex_skip_whitespaces = new Regex(@"\s+", RegexOptions.Compiled | RegexOptions.Multiline);
        public const int TAB_LENGTH = 7;

		public CmpFile(string filename)
		{
				loadFile(filename);
		} 

		public CmpFile()
		{
		}  

        /// <summary>
        /// Copies each list element by element, so removing entries from hlines leaves the snapshot
        /// unchanged.
        /// </summary>
        private void Clone()
        {
            foreach(string key in this.hlines.Keys)
            {
                List<int> lines2 = new List<int>();
                List<int> lines1=(List<int>)this.hlines[key];
                foreach (int line  in lines1)
                {
                    lines2.Add(line);
                }
                this.hlines_save.Add(key, lines2);
            }
        }

        /// <summary>
        /// Builds fresh copies again, so the snapshot stays intact for any number of later passes.
        /// </summary>
        public void ReLoadBeforeCompare()
        {
              this.hlines = new Hashtable();
            foreach(string key in this.hlines_save.Keys)
            {
                List<int> lines2 = new List<int>();
                List<int> lines1=(List<int>)this.hlines_save[key];
                foreach (int line  in lines1)
                {
                    lines2.Add(line);
                }
                this.hlines.Add(key, lines2);
            }
        }


        //ajoute une nouvelle ligne à la liste des lignes du fichier passé en paramètre
        private void storeNewLine(string line)
        {
            this.lines.Add(line); 
            List<int> nl;
            string cmp_line = line;
            if (IGNORE_WHITE_SPACE)
            {
              // Each run of whitespace, tabs included, becomes one space, so "a\t  b" and "a b"
              // share the key "a b".
              cmp_line = this.regex_skip_whitespaces.Replace(line, " ");
              this.cmp_lines.Add(cmp_line);
            }
            else
            {
                // Points cmp_lines at lines, so comparison text is the raw line and both lists
                // always match.
                this.cmp_lines = this.lines;
            }


            if (!this.hlines.ContainsKey(cmp_line))
            {
                nl = new List<int>();
                this.hlines.Add(cmp_line, nl);
            }
            else
            {
                nl = (List<int>)this.hlines[cmp_line];
            }

            // Example: lines "x","y","x" give hlines["x"] = [0,2] and hlines["y"] = [1].
            nl.Add(nbLine);
            nbLine++;
        }

       
        public override string ToString()
        {
            string s = "";
            s += "NbLine" + nbLine + "\n";
            foreach (string key in this.hlines.Keys)
            {
                s += "Line: " + key + " ";
                List<int> nl = (List<int>)this.hlines[key];
                foreach (int l in nl)
                {
                    s += l + ",";
                }
                s += "\n";
            }
            return s;
        }

        /**
         * permet de récupérer le premier indice qui corresponde au string line
         */
        public int firstLine(string line)
        {

         // The key must already exist, because the Hashtable indexer returns null for an unknown
         // key. With [0,2] this returns 0; after setLineAsUsed(key,0) it returns 2.
         List<int> lineNumbers=(List<int>)this.hlines[line];
         if (lineNumbers.Count == 0) { return ALREADY_USED; }
         return (int)lineNumbers[0];
        }


        public void setLineAsUsed(string line, int i)
        {
            List<int> nl=(List<int>)this.hlines[line];
            // List.Remove deletes the first equal value and does nothing if i is absent.
            nl.Remove(i);
        }


        /**
         * Charge un contenu de fichier dans l'objet à partir d'une chaine
         */
        public void loadContentOfFile(string contentOfFile)
        {
            nbLine = 0;
            try
            {
                int kBtotal = 0;
                string line = "";
                
                using (TextReader reader = new StringReader(contentOfFile))
                 {
                
                while (line != null)
                {
                    line = reader.ReadLine();
                    if (line != null)
                    {
                      // Counts characters without line breaks, so the check below fails once the
                      // total reaches 121*1024 = 123904.
                      kBtotal += line.Length;
                      int tabs = this.countTabulation(line);
                      int realLength = line.Length + tabs;
                      if (this.maxLength < realLength) { this.maxLength = realLength; }

                      // As for a file, the size limit reaches the caller (the catch below rethrows).
                      if (kBtotal / 1024 > MAXSIZE) { throw new Exception("Too much data to load (>" + MAXSIZE + ".Koctets)"); }
                      storeNewLine(line);
                    }
                }
                reader.Close();
                // Snapshot is taken only after every line has been stored.
                this.Clone();
                 }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private int countTabulation(string s)
        {
            // Each tab adds TAB_LENGTH, so "\t\tx" gives 14 and a realLength of 17.
            Match m = regex_count_tabulation.Match(s);
            int cpt = 0;
            while (m.Success)
            {
                m = m.NextMatch();
                cpt += TAB_LENGTH;
            }
            return cpt;
        }

        /**
         * Charge un fichier dans l'objet
         */
        public void loadFile(string filename)
        {
            int kBtotal = 0;
            nbLine = 0;
            using (TextReader reader = new StreamReader(filename, Encoding.UTF8))
            {

                string line = "";
                while (line != null)
                {
                    line = reader.ReadLine();
                    if (line != null)
                    {
                        kBtotal += line.Length;
                        int tabs = this.countTabulation(line);
                        int realLength = line.Length + tabs;
                        if (this.maxLength < realLength) { 
                            this.maxLength = realLength;
                        }

                        // Thrown before storeNewLine, so the line that crosses the limit is not
                        // stored, while earlier lines remain.
                        if (kBtotal / 1024 > MAXSIZE) { throw new Exception("Size of file '" + filename + "' is too big (>" + MAXSIZE + ".Koctets)"); }

                        storeNewLine(line);

                    }
                }
                reader.Close();
                // Taken after the whole file is read, so restores start from the complete index.
                this.Clone();
            }
        }

	}
}
