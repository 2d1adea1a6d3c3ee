namespace Ixvotor.Core.Model.ChannelMap
{
    using Ixvotor.Core.Model.DCLevel;
    using Ixvotor.Core.Model.VT;
    using Ixvotor.Core.Common;
    using Ixvotor.Core.Common.Attributes;
    using Ixvotor.Core.Model.Enums;
    using Ixvotor.Core.Model.Ppmu;

    /// <summary>
    /// Digital I/O channel with its PPMU, DC level, AC timing and timing offset settings.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class IOChannelInfo : ChannelInfo,ICopiable<IOChannelInfo>
    {
        /// <summary>
        /// Gets or sets the VT status information, including the VH, VL, VOH and VOL.
        /// </summary>
        public DCLevelStatusInfo DCLevelStatusInfo { get; set; } = new DCLevelStatusInfo();

        /// <summary>
        /// Gets or sets the DM ACTiming Offset status information.
        /// </summary>
        public ACTimingOffsetInfo ACTimingOffsetInfo { get; set; }= new ACTimingOffsetInfo();

        /// <summary>
        /// Gets or sets the DM ACTiming status information.
        /// </summary>
        public ACTimingStatusInfo ACTimingStatusInfo { get; set; } = new ACTimingStatusInfo();
        
        /// <summary>
        /// Initialize replaces the PPMU, DC level and AC timing objects that the field initializers
        /// created; ACTimingOffsetInfo is kept.
        /// </summary>
        public IOChannelInfo()
        {
            Initialize();
        }

        /// <summary>
        /// Makes a deep copy of the settings objects so changes to the clone do not affect this
        /// channel. FpgaInfo may be null and stays null.
        /// </summary>
        public override ChannelInfo Clone()
        {
            IOChannelInfo channel = new IOChannelInfo();
            channel.UpdateFrom(this);
            channel.PPMUStatusInfo = PPMUStatusInfo.Clone();
            channel.DCLevelStatusInfo = DCLevelStatusInfo.Clone();
            channel.ACTimingStatusInfo = ACTimingStatusInfo.Clone();
            channel.ACTimingOffsetInfo = ACTimingOffsetInfo.Clone();

            channel.FpgaInfo = FpgaInfo?.Clone();
            return channel;
        }

        public void CopyFrom(IOChannelInfo source)
        {
            base.CopyFrom(source);
        }

        public void UpdateFrom(IOChannelInfo source)
        {
            base.UpdateFrom(source);
        }

        /// <summary>
        /// Gets or sets the Parametric Per Pin Measure Unit status information.
        /// </summary>
        public PPMUStatusInfo PPMUStatusInfo { get; set; }

        /// <summary>
        /// Resets the settings to defaults but leaves ACTimingOffsetInfo and FpgaInfo as they are;
        /// InitializeACTimingOffsetInfo resets the offset.
        /// </summary>
        public override void Initialize()
        {
            PPMUStatusInfo = new PPMUStatusInfo();
            DCLevelStatusInfo = new DCLevelStatusInfo();
            ACTimingStatusInfo = new ACTimingStatusInfo();
        }

        public void InitializeACTimingOffsetInfo()
        {
            ACTimingOffsetInfo = new ACTimingOffsetInfo();
        }

        /// <summary>
        /// Sets one DC level field by kind. Kinds not listed are ignored.
        /// </summary>
        public void UpdateDCLevelValueByType(double value, DCLevelValueType dcLevelValueType)
        {
            switch (dcLevelValueType)
            {
                case DCLevelValueType.VIH:
                    DCLevelStatusInfo.VIH = value;
                    break;
                case DCLevelValueType.VIL:
                    DCLevelStatusInfo.VIL = value;
                    break;
                case DCLevelValueType.VOH:
                    DCLevelStatusInfo.VOH = value;
                    break;
                case DCLevelValueType.VOL:
                    DCLevelStatusInfo.VOL = value;
                    break;
                case DCLevelValueType.VTVoltage:
                    DCLevelStatusInfo.VTVoltage = value;
                    break;
                case DCLevelValueType.VTResistance:
                    DCLevelStatusInfo.VTResistance = value;
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the FGPA status information.
        /// </summary>
        public FpgaInfo FpgaInfo { get; set; }

        public override string ToString()
        {
            return $"IOChannelInfo: No: {No}, Signal: {Name}, Type: {Type}";
        }
    }

    public class PPMUStatusInfo
    {
        public PpmuIRange PpmuRange { get; set; }

        public VRange VRange { get; set; } = VRange.Normal;

        /// <summary>
        /// NaN means no force value has been set.
        /// </summary>
        public double Force { get; set; } = double.NaN;

        public PpmuMode PpmuMode { get; set; } = PpmuMode.FVMV_all;

        public PpmuMode PpmuClampMode { get; set; }

        public string HighClampValue { get; set; }="";

        public string LowClampValue { get; set; } = "";

        /// <summary>
        /// PpmuClampMode and the clamp values are not copied, so a clone starts with their
        /// defaults.
        /// </summary>
        public PPMUStatusInfo Clone()
        {
            PPMUStatusInfo result = new PPMUStatusInfo
            {
                PpmuMode = PpmuMode,
                PpmuRange = PpmuRange,
                VRange = VRange,
                Force = Force,
            };
            return result;
        }
    }

    /// <summary>
    /// Gets or sets the DM VT status information.
    /// </summary>
    public class DCLevelStatusInfo
    {
        /// <summary>
        /// NaN marks a level that has not been set.
        /// </summary>
        public double VIH { get; set; } = double.NaN;

        public double VIL { get; set; } = double.NaN;
        
        public double VOH { get; set; } = double.NaN;

        public double VOL { get; set; } = double.NaN;

        /// <summary>
        /// Clamp (VCH, VCL) and compare (VCompH, VCompL) levels, read by name when the levels are
        /// restored.
        /// </summary>
        public double VCH { get; set; } = double.NaN;

        public double VCL { get; set; } = double.NaN;

        public double VCompH { get; set; } = double.NaN;

        public double VCompL { get; set; } = double.NaN;
        
        /// <summary>
        /// Gets or sets the VT Voltage.
        /// </summary>
        public double VTVoltage { get; set; } = double.NaN;

        /// <summary>
        /// Gets or sets the VT TMUX router relay mode.
        /// </summary>
        public VTTMUXRelayMode VtTmuxRelayMode { get; set; }

        /// <summary>
        /// Gets or sets the VT Resistance.
        /// </summary>
        public double VTResistance { get; set; } = double.NaN;

        /// <summary>
        /// VTVoltage is copied with the levels; the clamp and compare levels (VCH, VCL, VCompH, VCompL) are not.
        /// </summary>
        public DCLevelStatusInfo Clone()
        {
            return new DCLevelStatusInfo
            {
                VIH = VIH,
                VTVoltage = VTVoltage,
                VIL = VIL,
                VOH = VOH,
                VOL = VOL,
                VTResistance = VTResistance,
                VtTmuxRelayMode=VtTmuxRelayMode,
            };
        }

        public override string ToString()
        {
            return $"VIH:{VIH} VIL:{VIL} VOH:{VOH} VOL:{VOL}";
        }
    }

    /// <summary>
    /// Gets or sets the information of Full Pin-By-Pin Guarding.
    /// </summary>
    public class FpgaInfo
    {
        /// <summary>
        /// Gets or sets the amount of drive ON.
        /// </summary>
        public double DriveOn { get; set; }

        /// <summary>
        /// Gets or sets the amount of compare.
        /// </summary>
        public double Compare { get; set; }

        public FpgaInfo Clone()
        {
            return new FpgaInfo { DriveOn = DriveOn, Compare = Compare };
        }
    }

    /// <summary>
    /// Gets or sets the ACTiming Offset status information.
    /// </summary>
    public class ACTimingOffsetInfo
    {
        /// <summary>
        /// Gets or sets the corrected ACTiming delay.
        /// </summary>
        public double Delay { get; set; }

        public ACTimingOffsetInfo Clone()
        {
            return new ACTimingOffsetInfo { Delay = Delay };
        }
    }

    /// <summary>
    /// Gets or sets the DM ACTiming status information.
    /// </summary>
    public class ACTimingStatusInfo
    {
        public double Period { get; set; }

        public double Open { get; set; }

        public ACTimingStatusInfo Clone()
        {
            return new ACTimingStatusInfo
            {
                Period=Period,
                Open=Open,
            };
        }
    }

}
