/*
 * Holds one rename record: the source file name, the name it ended up with, and when; id stays -1
 * until a caller sets it, and both names default to empty.
 */
using System;
using SyvoZa;
using ElraRel;

namespace EvreZaRename
{
    public class MAHistoRename
    {
        public int id = -1;
        public String source_filename = "";
        public String final_filename = "";
        public DateTime date;

        public MAHistoRename()
        {
        }

        public MAHistoRename(String source_filename, String final_filename, DateTime date)
        {
            this.source_filename = source_filename;
            this.final_filename = final_filename;
            this.date = date;
        }
    }
}
