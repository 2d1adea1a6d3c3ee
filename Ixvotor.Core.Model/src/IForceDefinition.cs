/*
 * Declares a generic force definition whose mode and current range types are structs chosen by the
 * implementer, on top of ICopiable's Guid and Name.
 */
using System.Xml.Serialization;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// 供电定义。
    /// </summary>
    /// <typeparam name="TMode">供电模式</typeparam>
    /// <typeparam name="TIRange">供电电流范围枚举类型。</typeparam>
    public interface IForceDefinition<TMode, TIRange>:ICopiable
        where TMode : struct
        where TIRange : struct
    {
        TMode Mode { get; set; }

        /// <summary>
        /// 供电电流范围枚举(共5档:自动/1A/15mA/200uA/15uA)。
        /// </summary>
        TIRange IRange { get; set; }

        /// <summary>
        /// Force and both clamps are Expressionable&lt;double&gt;, each with its own unit string
        /// below: Unit, ClampMaxUnit and ClampMinUnit.
        /// </summary>
        Expressionable<double> Force { get; set; }

        Expressionable<double> ClampMin { get; set; }

        Expressionable<double> ClampMax { get; set; }

        /// <summary>
        /// 供电电压范围(共5档:自动/10 V/5 V/2.5 V/0.6 V)。
        /// </summary>
        VRange VRange { get; set; }

        /// <summary>
        /// ForceMode is read-only, while the TMode-typed Mode above is settable.
        /// </summary>
        ForceMode ForceMode { get;}

        string Unit { get; set; }

        string ClampMaxUnit { get; set; }

        string ClampMinUnit { get; set; }
    }
}
