/*
 * Bit-valued states, where 0 means nothing to do, with lowercase aliases reusing the same values.
 */
using ElraRel;
using ObdeDex;

namespace PelteVik
{
    public enum FSTATUS { NOTHING_TODO=0, SAVE_HISTORY_RUNNING=2, APPLY_HISTORY_RUNNING=4, APPLY_HISTORY_NO_SUPPORT=8, UNKWNON = 128
        , RUN_COPY_FILE = SAVE_HISTORY_RUNNING, to_apply = APPLY_HISTORY_RUNNING, date_disconnected = APPLY_HISTORY_NO_SUPPORT, normal = NOTHING_TODO };
}
