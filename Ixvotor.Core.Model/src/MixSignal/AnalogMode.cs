/*
 * HP is 0 and HS is 1; DC and AC alias them, so ToString may return either name.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum AnalogMode
    {
        HP=0,
        HS,
        DC = HP,
        AC = HS
    }
}
