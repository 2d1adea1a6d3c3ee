namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Severity of a message or exception. The code writes the same level under several
    /// spellings; each spelling is an alias of one of the five levels.
    /// </summary>
    public enum Level
    {
        Debug = 0,

        Info = 1,
        INFO = Info,
        /// <summary>
        /// Progress notice at a key step.
        /// </summary>
        KeyNode = Info,

        Warning = 2,
        Warn = Warning,
        WARN = Warning,

        Error = 3,
        ERROR = Error,
        error = Error,
        错误 = Error,
        Exception = Error,
        Serious = Error,
        Level2 = Error,
        Middle = Error,
        Abort = Error,

        Fatal = 4,
        FATAL = Fatal,
        FatalError = Fatal,
        Critical = Fatal,
        CRITICAL = Fatal,
    }
}
