/*
 * Plain record of one file change in a backup configuration, holding old and new names, change
 * type, action, user, date, size and file type.
 */
using System;

namespace EvreZa
{
    public class History
    {
        public Int32 id = 0;
        public string filename = "";
        public string oldfilename = "";
        public string changetype = "";
        public string id_configuration = "";
        public FTYPE ffiletype = FTYPE.FILE;
        public string action = "";
		public string user = "";
		public DateTime date;
        public long size = 0;
    }
}
