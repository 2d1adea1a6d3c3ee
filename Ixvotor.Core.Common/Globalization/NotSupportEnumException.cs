using System;

namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Raised where code meets an enum value it has no branch for. The key is
    /// "NotSupportEnumException"; the arguments are the enum type name and the value.
    /// </summary>
    public class NotSupportEnumException<T> : IxvotorException where T : struct, Enum
    {
        public NotSupportEnumException(Module module, T value)
            : base(Level.Error, module, nameof(NotSupportEnumException<T>), null, typeof(T).Name, value)
        {
        }
    }
}
