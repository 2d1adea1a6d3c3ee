/*
 * Maps a Level onto the NotifyMessageLevel of the same name, for Info, Warning and Error only.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Flow;

namespace Ixvotor.Core.Model.Enums
{
    [DocBrowsable(DocBrowsableState.Never)]
    public static class NotifyMessageLevelExtenionMethods
    {
        /// <summary>
        /// Convert Ixvotor level to NotifyMessage level
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static NotifyMessageLevel As(this Level level)
        {
            switch (level)
            {
                case Level.Info:
                    return NotifyMessageLevel.Info;
                case Level.Warning:
                    return NotifyMessageLevel.Warning;
                case Level.Error:
                    return NotifyMessageLevel.Error;
                default:
                    // Any other Level throws instead of using a fallback, so adding a Level value
                    // requires a new case here before it can be converted.
                    throw new NotSupportEnumException<Level>(Module.Framework, level);  
            }
        }
    }
}
