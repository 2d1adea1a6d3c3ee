/*
 * Log output formats: TXT is 0 and STDF is 1.
 */
namespace Ixvotor.Core.Model.Flow
{
    public enum LogFileType
    {
        TXT = 0,
        STDF = 1
    }
}
