/*
 * Gives a flat form of an AC timing. One constructor reads an ACTimingInfo through explicit casts
 * of its Expressionable values, and ConvertACTimingInfo builds a new ACTimingInfo bound to a group
 * the caller supplies. EdgeInfo holds the edge positions as doubles, where ACTimingInfo keeps them
 * as float expressions.
 */
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Model.ACTiming
{
    public class ACTimingSetting
    {
        public string Name { get; set; }
        public string[] PinName { get; set; }
        public double Period { get; set; }
        public FmtMode FmtMode { get; set; }
        public EdgeInfo EdgeInfo { get; set; }

        public ACTimingSetting()
        {
            // EdgeInfo is created here so the converting constructor, which chains to this one,
            // can set its fields directly.
            EdgeInfo = new EdgeInfo();
        }
        public ACTimingSetting(ACTimingInfo acTimingInfo)
            : this()
        {
            Name = acTimingInfo.Name;
            // Reads the names through the timing's Signals, so this throws when its SignalGroup is
            // null.
            PinName = acTimingInfo.GetSignalNames();
            Period = (double)acTimingInfo.Period;
            FmtMode = acTimingInfo.Format;

            // EdgeInfo has no DriveOff field, so that edge is not carried over.
            EdgeInfo.CompareMode = acTimingInfo.EdgeMode;
            EdgeInfo.DriverOn = (float)acTimingInfo.DriveOn;
            EdgeInfo.Open = (float)acTimingInfo.Open;
            EdgeInfo.Close = (float)acTimingInfo.Close;
            EdgeInfo.DriverData = (float)acTimingInfo.DriveData;
            EdgeInfo.DriverReturn = (float)acTimingInfo.DriveReturn;
        }

        public ACTimingInfo ConvertACTimingInfo(DummySignalGroupInfo group)
        {
            // DriveOff stays at the ACTimingInfo default of 1. PinName is not used; the signals
            // come only from the group argument.
            var ret = new ACTimingInfo()
            {
                Name = Name,
                SignalGroup = group,
                Period = new Expressionable<double>(Period),
                Format = FmtMode,
                EdgeMode = EdgeInfo.CompareMode,
                DriveOn = new Expressionable<float>((float)EdgeInfo.DriverOn),
                DriveData = new Expressionable<float>((float)EdgeInfo.DriverData),
                DriveReturn = new Expressionable<float>((float)EdgeInfo.DriverReturn),
                Open = new Expressionable<float>((float)EdgeInfo.Open),
                Close = new Expressionable<float>((float)EdgeInfo.Close),
            };
            return ret;
        }
    }
    /// <summary>
    /// Edge times are doubles here. Converting back casts each one to float, so precision beyond
    /// float is lost.
    /// </summary>
    public class EdgeInfo
    {
        public CompareMode CompareMode { get; set; }
        public double DriverOn { get; set; }
        public double Open { get; set; }
        public double Close { get; set; }
        public double DriverData { get; set; }
        public double DriverReturn { get; set; }
        public EdgeInfo() { }
    }
}
