/*
 * A power-supply channel that carries a DPSStatusInfo with its current mode, ranges, force value
 * and clamps, and may point to the gang channel that owns it. The constructor sets a fresh status
 * through Initialize. Clone copies the base fields and then gives the clone its own copy of the
 * status, so the two don't share one status object.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Model.ChannelMap
{
    /// <summary>
    /// 带有当前状态的电源通道
    /// 针对UT通道也具备一些线性特性，因此单列，将DPS和UT分开
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class SupplyChannelInfo : ChannelInfo
    {
        /// <summary>
        /// 电源通道的当前状态
        /// </summary>
        public DPSStatusInfo DPSStatusInfo { get; set; }

        /// <summary>
        /// Set only through SetGangParent; a clone starts without one.
        /// </summary>
        public SupplyGangChannelInfo GangParent { get; private set; }

        public SupplyChannelInfo()
        {
            Initialize();
        }

        public override void Initialize()
        {
            DPSStatusInfo = new DPSStatusInfo();
        }

        public override ChannelInfo Clone()
        {
            var channelInfo = new SupplyChannelInfo();
            channelInfo.UpdateFrom(this);
            channelInfo.DPSStatusInfo = DPSStatusInfo.Clone();
            return channelInfo;
        }

        //用于刷新
        public void SetGangParent(SupplyGangChannelInfo channelInfo)
        {
            GangParent = channelInfo;
        }

        public override string ToString()
        {
            // PC_InterfaceDesign 2.3.51.6
            return $"SupplyChannelInfo: No: {No}, Signal: {Name}, Type: {Type.Format()}";
        }
    }

    /// <summary>
    /// 用于保存通道的当前状态
    /// </summary>
    public class DPSStatusInfo
    {
        public DpsMode DpsMode { get; set; } = DpsMode.FVMV_All;

        public VRange VRange { get; set; } = VRange.Normal;

        public DpsIRange DpsRange { get; set; }

        /// <summary>
        /// Force and both clamps start as NaN, and the clamp units start as empty strings.
        /// </summary>
        public double Force { get; set; } = double.NaN;

        public string ClampHUnit { get; set; } = "";

        public string ClampLUnit { get; set; } = "";

        public double ClampH { get; set; } = double.NaN;

        public double ClampL { get; set; } = double.NaN;

        /// <summary>
        /// Builds a new instance with all eight properties copied.
        /// </summary>
        public DPSStatusInfo Clone()
        {
            return new DPSStatusInfo
            {
                DpsMode = DpsMode,
                DpsRange = DpsRange,
                VRange = VRange,
                Force = Force,
                ClampHUnit = ClampHUnit,
                ClampLUnit = ClampLUnit,
                ClampH = ClampH,
                ClampL = ClampL
            };
        }
    }
}
