namespace ObdeDex
{
    /// <summary>
    /// Values up to 64 are single bits except APPLY, which equals FILE plus WATCHER.
    /// </summary>
    public enum Messagetype:int { IGNORE=0, NORMAL = 1, WARNING = 2, ERROR = 4, EMERGENCY = 8
        , FILE = 16, WATCHER = 32, APPLY = 48, SAVE = 64 };
}
