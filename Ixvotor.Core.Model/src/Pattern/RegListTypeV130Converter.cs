/*
 * Converts a RegListType value to RegListTypeV130 by matching the enum member name
 * case-insensitively. When the name has no match or the lookup throws, it falls back to a plain
 * numeric cast of the value.
 */
using System;

namespace Ixvotor.Core.Model.Pattern
{
    public class RegListTypeV130Converter
    {
        public static RegListTypeV130 RegListTypeToRegListTypeV130(RegListType regListType)
        {
            try
            {
                if (Enum.TryParse(Enum.GetName(typeof(RegListType), regListType), true,
                    out RegListTypeV130 regListTypeV130))
                {
                    return regListTypeV130;
                }

                return (RegListTypeV130)regListType;
            }
            catch (Exception)
            {
                return (RegListTypeV130)regListType;
            }
        }
    }
}
