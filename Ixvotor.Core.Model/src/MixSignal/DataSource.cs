/*
 * Customization is 1 and Load is 2; the default value 0 names no member.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum DataSource
    {
        Customization=1,
        Load
    }
}
