using ObdeDex;

namespace MibeTro
{
    public static class IXVENIX
    {
        /// <summary>
        /// Bits of COMPARE_STATUS.status and status_synchro, as int so they AND with them.
        /// </summary>
        public static class compareStatus
        {
            public const int ok = (int)COMPARE_STATUS.STATUS.OK;
            public const int destinationNotExist = (int)COMPARE_STATUS.STATUS.DESTINATION_NOT_EXIST;
            public const int dateDestinationIsNewer = (int)COMPARE_STATUS.STATUS.OLDER;
            public const int dateToUpdate = (int)COMPARE_STATUS.STATUS.NEWER;
            public const int notSameSize = (int)COMPARE_STATUS.STATUS.DIFF_SIZE;
            public const int notSameMD5 = (int)COMPARE_STATUS.STATUS.DIFF_MD5;
            public const int syncrhonized = (int)COMPARE_STATUS.STATUS.SYNCHRONIZED;
            /// <summary>
            /// No COMPARE_STATUS bit stands for an error: a bit of its own that the compare never
            /// sets (0 would match every status).
            /// </summary>
            public const int errorCompare = 0x100;
        }
    }
}
