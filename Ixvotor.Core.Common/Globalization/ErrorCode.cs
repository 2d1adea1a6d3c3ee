namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Message keys given as codes; the member name is the key (ErrorCode._70185 is "_70185").
    /// </summary>
    public enum ErrorCode
    {
        _00092 = 92,
        _00093 = 93,
        _00094 = 94,
        _00217 = 217,
        _00218 = 218,
        _00219 = 219,
        _10035 = 10035,
        _20028 = 20028,
        _30020 = 30020,
        _70107 = 70107,
        _70131 = 70131,
        _70138 = 70138,
        _70185 = 70185,
    }
}
