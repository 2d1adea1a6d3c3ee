/*
 * Carries the settings for one shmoo run as get-only properties: the runner context, the pattern,
 * AC timing and DC level names, the X and Y axis types, signal and spec names, selected pins and
 * DPS names. Each of the four constructors fills a different subset of them. Any property a
 * constructor does not assign stays null, or stays at the default value of its enum for XType and
 * YType.
 */
namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    using Ixvotor.Core.Model.Shmoo;

    public class ShmooData
    {
        //
        // 摘要:
        //     调试环境Context
        public IFlowRunnerContext FlowRunnerContext { get; }
        //
        // 摘要:
        //     PatternName
        public string PatternName { get; }
        //
        // 摘要:
        //     AcTimingName
        public string ACTimingName { get; }
        //
        // 摘要:
        //     DCLevelName
        public string DCLevelName { get; }
        //
        // 摘要:
        //     DPSNames
        public string[] DPSNames { get; }
        //
        // 摘要:
        //     XType
        public XType XType { get; }
        //
        // 摘要:
        //     Ytype
        public YType YType { get; }
        //
        // 摘要:
        //     XSignalNames
        public string[] XSignalNames { get; }
        //
        // 摘要:
        //     YSignalNames
        public string[] YSignalNames { get; }
        //
        // 摘要:
        //     XSpecName
        public string XSpecName { get; }
        //
        // 摘要:
        //     YSpecName
        public string YSpecName { get; }
        //
        // 摘要:
        //     PinNames
        public string[] PinNames { get; }

        /// <summary>
        /// Fills every property. The arrays are stored by reference, so later changes the caller
        /// makes to them show through these properties.
        /// </summary>
        public ShmooData(IFlowRunnerContext context, string patternName, string acTimingName,
                    string dclevelName, XType xType, YType yType,
                    string[] xPins, string[] yPins, string xSpecName, string ySpecName,
                    string[] selectPins, string[] dpsNames)
        {
            FlowRunnerContext = context;
            PatternName = patternName;
            ACTimingName = acTimingName;
            DCLevelName = dclevelName;
            XType = xType;
            YType = yType;
            XSignalNames = xPins;
            YSignalNames = yPins;
            XSpecName = xSpecName;
            YSpecName = ySpecName;
            PinNames = selectPins;
            DPSNames = dpsNames;
        }

        /// <summary>
        /// Used when both axes sweep the same pins: xPins is stored as both XSignalNames and
        /// YSignalNames. Pattern name, spec names, pin names and DPS names stay null.
        /// </summary>
        public ShmooData(IFlowRunnerContext context, string acTimingName, string[] xPins, string dclevelName, XType xType = XType.PIN, YType yType = YType.PIN)
        {
            FlowRunnerContext = context;
            ACTimingName = acTimingName;
            XType = xType;
            YType = yType;
            XSignalNames = xPins;
            YSignalNames = xPins;
            DCLevelName = dclevelName;
        }

        /// <summary>
        /// Sets only the Y axis over named signals. XType has no parameter here, so it stays at its
        /// enum default.
        /// </summary>
        public ShmooData(IFlowRunnerContext context, string patternName, string acTimingName, string[] ySignalNames, string ySpecName, YType yType = YType.PIN)
        {
            FlowRunnerContext = context;
            PatternName = patternName;
            ACTimingName = acTimingName;
            YSignalNames = ySignalNames;
            YSpecName = ySpecName;
            YType = yType;
        }

        /// <summary>
        /// Differs from the previous overload by taking a string rather than a string array in the
        /// fourth position. YType defaults to DPS, and no signal names are set.
        /// </summary>
        public ShmooData(IFlowRunnerContext context, string patternName, string acTimingName, string ySpecName, string[] dpsNames, YType yType = YType.DPS)
        {
            FlowRunnerContext = context;
            PatternName = patternName;
            ACTimingName = acTimingName;
            YSpecName = ySpecName;
            YType = yType;
            DPSNames = dpsNames;
        }

    }
}
