/*
 * Starts at 1, so Single is 1, Continuous is 2, and default value 0 names neither.
 */
using System;
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum ADCSampleMode
    {
        Single=1,
        Continuous
    }
}
