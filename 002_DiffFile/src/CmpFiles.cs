using System.Collections;
using System.Collections.Generic;

// Classe qui permet de comparer deux fichiers
namespace DiffFile
{
	public class CmpFiles
	{
		
		public string filename1;
		public string filename2;
		private CmpFile f1;
		private CmpFile f2;
		public List<ResultCompare> listCompare=new List<ResultCompare>();


        public CmpFiles(string filename1, string filename2)
        {
          this.filename1 = filename1;
          this.filename2 = filename2;
          this.f1 = new CmpFile(filename1);
          this.f2 = new CmpFile(filename2);
        }

        /**
         * Compare deux fichiers à partir d'un contenu de fichier
         */
        public void loadFromContent(string contentOfFile1, string contentOfFile2)
        {
            this.f1 = new CmpFile();
            this.f2 = new CmpFile();
            this.f1.loadContentOfFile(contentOfFile1);
            this.f2.loadContentOfFile(contentOfFile2);
        }

         public void reload()
         {
          this.f1 = new CmpFile(filename1);
          this.f2 = new CmpFile(filename2);
         }

        public class ResultAnalyse
        {
            public const int NOT_FOUND = -1;

            public int nline1 = NOT_FOUND;
            public int nline2 = NOT_FOUND;
        }

        public class ComparedLine
        {
          public enum STATE
             {
                                SAME,
                                MISSING,
                                ADDED,
                                UNKNOWN,
                                IGNORED
                }
          public string cmp_line;
          public string line;
         public int nline1 = -1;
         public int nline2 = -1;

         public STATE status=STATE.UNKNOWN;
        }



        /**
        * Analyse une ligne du fichier 1 pour savoir si elle apparait dans un autre endroit du fichier 2
        */
        private ResultAnalyse analyseLine(int currentLine, string line)
        {
            ResultAnalyse result = new ResultAnalyse();

                // Only the first unused occurrence in file 2 is taken; if every occurrence is
                // used, firstLine returns ALREADY_USED.
                if (f2.hlines.ContainsKey(line))
                {
                    int nline = f2.firstLine((string)line);
                 
                    if (result.nline2 == ResultAnalyse.NOT_FOUND) //permet de pointer sur la premiere occurrence de cette ligne, nous ne voulons pas pointer sur une ligne que nous avons applée plus tard
                    {
                        result.nline2 = nline;
                        result.nline1 = currentLine;
                    }
                }

            return result;
        }

        public class ResultCompare{
          
          public int maxLengthF1;
          public int maxLengthF2;
          public string s = "";
          public int firstIgnoredLine=-1;
          public int nbCommunLines=0;
          public int weight=0;
          public List<ComparedLine> lines = new List<ComparedLine>();
          public List<string> cmp_linesF1;
          public List<string> cmp_linesF2;
          public List<string> linesF1;
          public List<string> linesF2;
          
        }

        /*
         * Compare deux fichiers (obj1 et obj2) et attribut chaque ligne trouvée dans une colonne différente (ResultCompare)
         */
        private ResultCompare Compare(int fromLine)
        {

            ResultCompare result = new ResultCompare();

            // i is the cursor in file 2 and only moves forward; any file 2 line below i that was
            // not emitted can no longer be matched.
            int i = 0; //numéro de ligne à partir du document2 (exemple : ligne 10 du document2 n'est pas trouvée dans le document1 donc elle ne sera pas incrémentée, comme ça lorsqu'on reviendra à la ligne 8 du document1 (par exemple) on verra que dessus il y a la ligne 10
            int j = 0; //numéro de ligne à partir du document1
            result.maxLengthF1 = f1.maxLength;
            result.maxLengthF2 = f2.maxLength;
            result.cmp_linesF1 = f1.cmp_lines;
            result.cmp_linesF2 = f2.cmp_lines;
            result.linesF1 = f1.lines;
            result.linesF2 = f2.lines;

            while (j < f1.nbLine)
            {
              string cmp_line = f1.cmp_lines[j];
              string line = f1.lines[j];

              ResultAnalyse res1 = this.analyseLine(j, cmp_line);

                    ComparedLine cmpLine = new ComparedLine();
                    cmpLine.status = ComparedLine.STATE.UNKNOWN;
                    
                    cmpLine.nline1 = j;
                    cmpLine.nline2 = i;

                    cmpLine.cmp_line = cmp_line;
                    cmpLine.line = line;
                    
                    if (res1.nline1 == -1) // si la ligne en cours de lecture du document 1 n'est pas trouvé 
                    {
                        result.s += "< :" + j +" "+cmp_line +"\n";
                        cmpLine.status = ComparedLine.STATE.MISSING;
                        f1.setLineAsUsed(cmp_line, j);
                    }
                    else
                    {
                        // Line j only counts as shared if its first unused occurrence in file 2 is
                        // at or after the cursor i, so matches never cross. Lines before fromLine
                        // are always reported missing, which makes each retry start aligning later
                        // in file 1.
                        if (res1.nline2 != CmpFile.ALREADY_USED && res1.nline2 >= i && j>=fromLine)
                        {
                            
                
                            // Every file 2 line between the cursor and the match is emitted as
                            // ADDED before the shared line, keeping the output in file 2 order.
                            while (i < res1.nline2)
                            {
                                
                                string cmp_lineF2 = f2.cmp_lines[i];
                                string lineF2 = f2.lines[i];
                              f2.setLineAsUsed(cmp_lineF2, i);
                              result.s += "  > :" + i + "    "+cmp_lineF2+"\n";
                              ComparedLine toAdd = new ComparedLine();
                              toAdd.cmp_line = cmp_lineF2;
                              toAdd.line = lineF2;
                              toAdd.status = ComparedLine.STATE.ADDED;
                              toAdd.nline1 = j;
                              toAdd.nline2 = i;
                              result.lines.Add(toAdd);
                                i++;
                              
                            }
                            result.nbCommunLines++;
                             result.weight += cmp_line.Length;
                            result.s += " = :" + j + "  "+cmp_line+"\n";
                            
                            
                            // i now equals the matched file 2 index, because the loop above
                            // advanced i up to res1.nline2.
                            cmpLine.nline2 = i;
                            cmpLine.status = ComparedLine.STATE.SAME;
                            i++;
                        }
                        else
                        {
                            result.s += "< :" + j + " " +cmp_line+"\n";
                            cmpLine.status = ComparedLine.STATE.MISSING;
                            // Records the first line that had a match but was skipped; CompareV2
                            // and CompareV1 restart the alignment from here.
                            if (result.firstIgnoredLine == -1) { result.firstIgnoredLine = res1.nline1; }
                        }

                        // Consumes the matched occurrence in both files even when the line was
                        // reported missing, so a later duplicate of the same text maps to its next
                        // occurrence. When firstLine returned ALREADY_USED, Remove(-2) finds
                        // nothing and changes nothing.
                        f2.setLineAsUsed(cmp_line, res1.nline2);
                        f1.setLineAsUsed(cmp_line, res1.nline1);
                    }

                    result.lines.Add(cmpLine);
                j++;
             }

                 // ajout des lignes restantes du document2
             while (i < f2.nbLine)
             {
              string cmp_lineF2 = f2.cmp_lines[i];
              f2.setLineAsUsed(cmp_lineF2, i);
              result.s += "  > :" + i + "    "+cmp_lineF2+"\n";
              ComparedLine toAdd = new ComparedLine();
              toAdd.cmp_line = cmp_lineF2;
              toAdd.status = ComparedLine.STATE.ADDED;
              toAdd.nline1 = j;
              toAdd.nline2 = i;
              toAdd.line = f2.lines[i];
              result.lines.Add(toAdd);
                i++;
             }
            return result;
        }

        /*
         * Compare deux fichiers (obj1 et obj2) et attribut chaque ligne trouvée dans une colonne différente (ResultCompare)
         */
        public ResultCompare CompareV2(bool bestCompare)
        {
          Hashtable savedIgnored = new Hashtable();
          // The first pass does not call ReLoadBeforeCompare, so it relies on hlines still being
          // in its freshly loaded state.
          ResultCompare result = Compare(0);

          ResultCompare bestResult=result;
          listCompare.Clear();
         
          // Each retry starts from the first skipped line of the previous pass. savedIgnored stops
          // the loop once a start line repeats, so it ends after at most one pass per line of file
          // 1.
          while (result.firstIgnoredLine != -1 && !savedIgnored.ContainsKey(result.firstIgnoredLine))
          {
               savedIgnored.Add(result.firstIgnoredLine, true);
               // Compare consumes entries in hlines, so both files must be restored from their
               // saved copies before each pass.
               f1.ReLoadBeforeCompare();
              f2.ReLoadBeforeCompare();
              result = Compare(result.firstIgnoredLine);
              listCompare.Add(result);
              // The best pass is the one whose shared lines have the greatest total length, so one
              // long shared line can outweigh several short ones.
              if (result.weight > bestResult.weight)
              {
                  bestResult = result;
                   bestResult.cmp_linesF1 = f1.cmp_lines;
                   bestResult.cmp_linesF2 = f2.cmp_lines;
                  bestResult.linesF1 = f1.lines;
                  bestResult.linesF2 = f2.lines;
              }
          }

          return bestResult;
        }

        /*
         * Compare deux fichiers (obj1 et obj2) et attribut chaque ligne trouvée dans une colonne différente (ResultCompare)
         */
        public ResultCompare CompareV1(bool bestCompare)
        {
            // on regarde dans savedIgnored s'il n'est pas déjà passé avant (exemple: dans le fichier 1 il n'y a pas de ligne à missing, et dans le fichier deux il y a des ligne en plus et des lignes manquantes, savedIgnored va stocker la ligne du premier MISSING aans le fichier deux, et on va y revenir plusieurs fois sans cette protection)
            Hashtable savedIgnored = new Hashtable();

            ResultCompare result = Compare(0);

            ResultCompare bestResult=result;
            // With bestCompare set, results of more than 250 lines skip the retries and return the
            // first pass.
            if (bestCompare && result.lines.Count > 250)
            {
                return result;
            }

            while (result.firstIgnoredLine != -1 && !savedIgnored.ContainsKey(result.firstIgnoredLine))
            {
                 savedIgnored.Add(result.firstIgnoredLine, true);
                f1.ReLoadBeforeCompare();
                f2.ReLoadBeforeCompare();
                result = Compare(result.firstIgnoredLine);
                // Unlike CompareV2, this variant keeps the pass with the most shared lines, not
                // the greatest total length.
                if (result.nbCommunLines>bestResult.nbCommunLines)
                {
                    bestResult = result;
                }
            }
            // The line lists attached here are the file lists at the end of the loop, whichever
            // pass was kept.
            bestResult.cmp_linesF1 = f1.cmp_lines;
                   bestResult.cmp_linesF2 = f2.cmp_lines;
                  bestResult.linesF1 = f1.lines;
                  bestResult.linesF2 = f2.lines;
            return bestResult;
        }
		
	}
}
