/*
 * Runs from TESTITEM = 1 to PATRAM = 7; TEST_ITEM_STRUCTURE aliases TESTITEM, so the value 1 has
 * two names and 0 has none.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum MemoryType
    {
        TESTITEM = 1,
        LOG,
        CAPTRUE,
        PARAMETE,
        GENERIC,
        SAMPLE,
        PATRAM,
        TEST_ITEM_STRUCTURE = TESTITEM

    }
}
