/*
 * PPMU current range choices numbered zero to four, each tagged with a text alias.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Ppmu
{
    /// <summary>
    /// 可将枚举当枚举使用（即后台公式不后去别名，另使用方法获取别名生成的前台自动转换为本枚举，
    /// 枚举可以使用最佳，但枚举查询不方便，需用户自行判断选择那个，
    /// 后又字符串，但字符串查询方便，但后台判断只能查别名
    /// </summary>
    [Alias]
    public enum PpmuIRange
    {
        [AliasName("5uA", Default = true)] _5uA = 0,
        [AliasName("20uA", Default = true)] _20uA,
        [AliasName("200uA", Default = true)] _200uA,
        [AliasName("2mA", Default = true)] _2mA,
        [AliasName("60mA", Default = true)] _60mA,
        /// <summary>
        /// uA and UA both equal _5uA, so value zero has three names.
        /// </summary>
        uA = _5uA, UA = _5uA
    }
}
