namespace ObdeDex
{
    /// <summary>
    /// Values up to 64 are single bits except APPLY, which equals FILE plus WATCHER. The members
    /// after SAVE combine a level with a source; only bits 32 and 64 reach the tray (Daemon).
    /// </summary>
    public enum Messagetype:int { IGNORE=0, NORMAL = 1, WARNING = 2, ERROR = 4, EMERGENCY = 8
        , FILE = 16, WATCHER = 32, APPLY = 48, SAVE = 64
        , MESSAGE_ERROR_16 = 16, MESSAGE_ERROR_32 = 32, MESSAGE_ERROR_64 = 64, MESSAGE_ERROR_34 = 34, MESSAGE_ERROR_36 = 36
        , ERROR_LOG = SAVE | ERROR, info = NORMAL, warning = APPLY | WARNING, attention = APPLY | WARNING
        , elementsCopyABORTED = APPLY | ERROR, elementsCopyERROR = APPLY | ERROR, debug_trace = IGNORE };
}
