using System.Linq;

namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Builds the text of a keyed message: the key, then its arguments.
    /// </summary>
    public static class MessageFormatter
    {
        /// <summary>
        /// "key" alone, or "key: arg1, arg2" (a null argument is written as empty).
        /// </summary>
        public static string Format(Level level, Module module, string key, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return key;
            }
            return key + ": " + string.Join(", ", args.Select(t => t?.ToString()));
        }
    }
}
