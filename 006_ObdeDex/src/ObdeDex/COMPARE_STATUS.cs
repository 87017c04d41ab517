/*
 * Holds one comparison of a source file with a destination: both paths, write times, lengths and
 * MD5 strings, a bit-flag status, a separate synchronization status and the last error message.
 */
using System;

namespace ObdeDex
{
    public class COMPARE_STATUS
    {
        public enum STATUS { UNKNOWN = 0x0001, 
                             OK  = 0x02, 
                             DESTINATION_NOT_EXIST = 0x004, 
                             OLDER = 0x008, 
                             NEWER = 0x010, 
                             DIFF_SIZE = 0x20, 
                             DIFF_MD5  = 0x40, 
                             SYNCHRONIZED = 0x80
        };
        public DateTime date_source; 
        public DateTime date_compared;
        /// <summary>
        /// Difference flags are OR-ed onto this starting OK value, so OLDER with DIFF_SIZE reads
        /// 0x02|0x08|0x20 = 0x2A.
        /// </summary>
        public int status   = (int) STATUS.OK;
        public int status_synchro = (int) STATUS.UNKNOWN;
        public String md5_source = ""; 
        public String md5_compared = "";
        public String file_source = "";
        public String file_compared = "";
        public String last_error    = ""; 
        public long length_source = 0;
        public long length_compared = 0; 
    }

}
