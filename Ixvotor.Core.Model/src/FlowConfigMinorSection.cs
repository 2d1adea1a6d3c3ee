/*
 * Flags byte in which Both is 0xFF, so it contains Eng (0x01), OI (0x04) and every other bit.
 */
using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model {
    [Flags]
    [DocBrowsable(DocBrowsableState.Never)]
    public enum FlowConfigMinorSection : byte {
        Both = 0xFF,
        Eng = 0x01,
        OI = 0x04
    }
}
