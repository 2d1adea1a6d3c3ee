/*
 * Returns CPLD default commands for one board type as a LinkedList of byte arrays, beside two
 * parameterless void steps for sending config and checking presetting.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Pattern Config设置Domain
    /// </summary>
    public interface IPatternConfigSettingDomain
    {
        /// <summary>
        /// 根据板卡类型获取Cpld默认值命令
        /// </summary>
        /// <param name="k7Type">当前板卡类型</param>
        /// <returns></returns>
        LinkedList<byte[]> GetPatternDefault(K7Type k7Type);      
        void SendPatternConfigCmd();        
        void CheckPatternPresetting();
    }
}
