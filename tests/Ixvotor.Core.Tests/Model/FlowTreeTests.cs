/*
 * Checks the flow tree. A FlowInfo holds items, each item holds function nodes, and conditions,
 * enable words and marks decide which functions are enabled. Function and Item append nodes
 * straight to Children. ProgramCatalog fills a catalog with named PPMU, DPS, VT, pattern, code
 * test case and binning entries and then calls BuildQuery, so SyncParameters and the flow analyses
 * can resolve function arguments against it. Other tests cover adding, renaming and deleting jobs,
 * and lookups of patterns, test cases and VT entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.VT;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public class FlowTreeTests
    {
        private static FlowFunctionNodeInfo Function(FlowItemNodeInfo item, string type, string name)
        {
            var function = new FlowFunctionNodeInfo(item) { Type = type, Name = name };
            item.Children.Add(function);
            return function;
        }

        private static FlowItemNodeInfo Item(FlowInfo flow, string name, string condition = "")
        {
            // Index is set to the count before the item is added, so items are numbered 0, 1, 2 in
            // insertion order.
            var item = new FlowItemNodeInfo(flow) { Name = name, Index = flow.Children.Count, Condition = condition };
            flow.Children.Add(item);
            return item;
        }

        [Fact]
        public void EnableWordsAndMarksDecideWhichFunctionsAreEnabled()
        {
            var flow = new FlowInfo("Main");
            var hot = Item(flow, "Hot", "HOT");
            Function(hot, "Pattern", "P1[True,False,10,True]");
            var both = Function(Item(flow, "Both"), "DPS", "D1");
            // A comma-separated condition lists several enable words.
            both.Condition = "hot,Cold";
            var marked = Item(flow, "Marked");
            marked.IsMarked = true;
            Function(marked, "PPMU", "M1");

            // Defined words are gathered from the conditions in first-seen order, and duplicates
            // are dropped regardless of case, so "hot" is not added again after "HOT".
            Assert.Equal(new[] { "HOT", "Cold" }, flow.DefinedEnableWords);
            // Resetting to a word that no condition defines throws.
            Assert.Throws<InvalidOperationException>(() => flow.ResetEnableWords(new List<string> { "Warm" }));
            flow.ResetEnableWords(new List<string> { "hot" });
            flow.EvalAllCondition();

            var enabled = new List<string>();
            flow.TraverseAllLeaf(f => { if (f.IsEnabled) enabled.Add(f.Func); });
            // After evaluation only P1 is enabled. D1, whose condition lists hot together with
            // Cold, is not, and neither is M1 under the marked item.
            Assert.Equal(new[] { "P1" }, enabled);
            // The bracketed arguments are split on commas into raw parameters, and Func keeps the
            // name before the bracket.
            Assert.Equal(new[] { "True", "False", "10", "True" }, hot.Functions[0].RawParameters);
        }

        [Fact]
        public void JobsAreAddedRenamedAndDeletedAndTheFirstIsEffective()
        {
            var catalog = new FlowCatalog();
            // With no job defined there is no effective flow, so the call throws.
            Assert.Throws<IxvotorException>(() => catalog.GetEffectiveFlow());

            catalog.AddJob("Main");
            catalog.AddJob("Retest");
            // Job names must be unique regardless of case.
            Assert.Throws<IxvotorException>(() => catalog.AddJob("main"));
            catalog.RenameJob("Retest", "Final");
            // Renaming a job that no longer exists throws.
            Assert.Throws<IxvotorException>(() => catalog.RenameJob("Retest", "X"));
            Assert.Equal(new[] { "Main", "Final" }, catalog.GetJobs());
            catalog.DeleteJob("Main");
            // Deleting Main leaves Final first, and it becomes the effective flow.
            Assert.Equal("Final", catalog.GetEffectiveFlow().Name);

            Item(catalog.GetEffectiveFlow(), "I", "");
            Item(catalog.GetEffectiveFlow(), "I", "");
            // Job and item names are matched regardless of case. The optional number picks among
            // items with the same name: 1 finds the second, and leaving it out finds the first.
            Assert.Equal(1, catalog.GetFlowItem("final", "i", 1).Index);
            Assert.Equal(0, catalog.GetFlowItem("Final", "I").Index);
        }

        private static FlowCatalog ProgramCatalog()
        {
            var catalog = ModelTestCatalog.TwoSites();
            catalog.Add(new VariableInfo("T", 20));
            catalog.Add(new PpmuInfo { Name = "PPMU1" });
            catalog.Add(new DpsInfo { Name = "DPS1" });
            catalog.Add(new VTInfo("VT1"));
            catalog.Add(new Ixvotor.Core.Model.Pattern.PatternInfo { Name = "P1" });
            var code = new IxvotorCodeInfo { Name = "Code" };
            // TC1 refers to patterns P2 and P3, which the flow analyses count as used through this
            // test case.
            code.TestCases.Add(new IxvotorCodeTestCaseInfo(code) { Name = "TC1", Patterns = new[] { "P2", "P3" } });
            catalog.Add(code);
            catalog.Add(new BinningInfo
            {
                TestNo = 100, TestSuite = "S", TestName = "S_100", PassSoftBin = new SoftBinMapInfo { Name = "DEFAULT_SOFT_PASS_BIN" },
                FailSoftBin = new SoftBinMapInfo { Name = "DEFAULT_SOFT_FAIL_BIN" },
            });
            catalog.BuildQuery();
            return catalog;
        }

        /// <summary>
        /// Each row gives a function type and text, one parameter name and its expected formatted
        /// value. $T resolves to 20 from the catalog.
        /// </summary>
        [Theory]
        [InlineData("DefaultType", "Delay[$T]", "Delay(ms)", "20")]
        [InlineData("DefaultType", "DigitalCard_Reset[DigitalCard2_Reset]", "EdgeMode", "DigitalCard2_Reset")]
        [InlineData("DefaultType", "LoadBoard[Relay_Off,IO1,VDD]", "Relay EdgeMode", "Relay_Off")]
        [InlineData("DefaultType", "DPSForce[DPS1]", "DefaultDPSForce", "DPS1")]
        [InlineData("DefaultType", "SelfCalibration[4.8,5.2]", "Max", "5.2")]
        [InlineData("DefaultType", "Editing[TC1]", "Test Case", "TC1")]
        [InlineData("DefaultType", "Shmoo[P1,DC,AC,S,X,DPS,0,1,5,IO1,NULL,Y,CompareStrobe,2,4,3,NULL,DPS1,9]", "DPSNames", "DPS1")]
        [InlineData("DefaultType", "Shmoo[P1,DC,AC,S,X,DPS,0,1,5,IO1,NULL,Y,CompareStrobe,2,4,3,NULL,DPS1,9]", "XType", "DPS")]
        [InlineData("DefaultType", "PinMargin[P1,AC,S,Spec,VIH,0,1,5,0.5,IO1,3]", "SpecForm", "0")]
        [InlineData("DefaultType", "VMinVMax[P1,AC,S,Spec,DPS,1,2,5,0.1,2,DPS1,3]", "StepAgain", "2")]
        [InlineData("DefaultType", "FreeRunning[20,IO1,VDD,Start]", "PinNames", "IO1,VDD")]
        [InlineData("DefaultType", "DpsRelay[EXT,VDD]", "Pin", "VDD")]
        [InlineData("DefaultType", "HWCalibration[To1ohm]", "Load Board Status", "To1ohm")]
        [InlineData("DefaultType", "StartPattern[P9]", "Pattern", "P9")]
        [InlineData("DefaultType", "DPSClamp[VDD,IO1,FVMI,_2mA,Normal,0,1.5]", "Pin", "VDD,IO1")]
        [InlineData("DefaultType", "PPMUOffset[PPMU1]", "PPMU", "PPMU1")]
        [InlineData("DefaultType", "Clear_Error_Memory", null, null)]
        [InlineData("PPMU", "PPMU1", "Action", "PPMU1")]
        [InlineData("Pattern", "P1[False,True,$T,False]", "ClearAllDelay", "20")]
        [InlineData("ResultSetting", "ReadErrorMemory[P1,64,IO1,VDD,100]", "Binning", "S_100")]
        [InlineData("ResultSetting", "ReadFrequency[3,1.5,0,10,IO1,999,MHz]", "Binning", "Undefined")]
        [InlineData("ResultSetting", "PpmuSetting[FIMV,$T,_20uA,-1,1,Enable,NA,NA,Voltage,IO1,VDD,OS,0.5,100]", "PPMU Force", "20")]
        [InlineData("ResultSetting", "PpmuSettingGeneral[FVMI,1.2,_2mA,NA,NA,IO1,Serial,0,1,100]", "OtherPinVoltage", "0")]
        [InlineData("ResultSetting", "DCMeasure[16,$T,100]", "IntervalTimeUs", "20")]
        public void SyncParametersParsesEachFunctionIntoTypedParameters(string type, string name, string parameter, string expected)
        {
            var catalog = ProgramCatalog();
            var item = Item(new FlowInfo(), "Item");
            var function = Function(item, type, name);
            // Only the ReadFrequency row contains 999, so it alone is marked, and its Binning
            // formats as Undefined.
            function.IsMarked = name.Contains("999");

            function.SyncParameters(catalog);

            // Clear_Error_Memory has no brackets and yields no parameters.
            if (parameter == null)
            {
                Assert.Equal(0, function.Parameters.Count);
                return;
            }
            Assert.Equal(expected, function.Parameters[parameter].Format());
        }

        [Fact]
        public void SyncParametersRefusesUnknownFunctionsAndMissingItems()
        {
            var catalog = ProgramCatalog();
            var item = Item(new FlowInfo(), "Item");

            // An unknown type throws NotSupportedException. A DPS name missing from the catalog
            // throws InvalidOperationException. A DCMeasure ending in 999, a TestNo no binning
            // has, throws KeyNotFoundException.
            Assert.Throws<NotSupportedException>(() => Function(item, "Nope", "X").SyncParameters(catalog));
            Assert.Throws<InvalidOperationException>(() => Function(item, "DPS", "DPS9").SyncParameters(catalog));
            Assert.Throws<KeyNotFoundException>(() => Function(item, "ResultSetting", "DCMeasure[1,1,999]").SyncParameters(catalog));
            var marked = Function(item, "DPS", "DPS9");
            marked.IsMarked = true;
            // Once marked, the missing DPS9 no longer throws, and the Action parameter carries a
            // DpsInfo with that name.
            marked.SyncParameters(catalog);
            Assert.Equal("DPS9", marked.GetParameter<DpsInfo>("Action").Name);
        }

        [Fact]
        public void FlowAnalysesFindPatternsFunctionsTestCasesAndVT()
        {
            var catalog = ProgramCatalog();
            var flow = new FlowInfo("Main");
            var item = Item(flow, "Item");
            Function(item, "Pattern", "P1[True,False,10,True]");
            Function(item, "DefaultType", "Editing[tc1]");
            Function(item, "DPS", "DPS1");
            // The marked P4 is left out of the patterns the flow uses.
            Function(item, "Pattern", "P4[True,False,10,True]").IsMarked = true;
            catalog.Add(flow);

            // The used set takes P1 from the Pattern function and P2 and P3 from test case TC1
            // through Editing[tc1].
            Assert.Equal(new[] { "P1", "P2", "P3" }, catalog.GetFlowUsedPatternSet().OrderBy(t => t));
            Assert.Equal(new[] { "P1" }, catalog.GetFlowFunctionNodeInfoByType(MyFunctionType.Pattern).Select(t => t.Func));
            // Test case lookup ignores case.
            Assert.Equal("TC1", catalog.GetIxvotorCodeTestCaseInfoByName("tc1").Name);
            Assert.Single(catalog.GetAllIxvotorCodeTestCaseInfos());
            // GetVTInfoByName returns the shared Clear for "null" and NA for an unknown name.
            // Otherwise it returns the catalog's own entry, matched regardless of case.
            Assert.Same(VTInfo.Clear, catalog.GetVTInfoByName("null"));
            Assert.Same(catalog.GetByName<VTInfo>("VT1"), catalog.GetVTInfoByName("vt1"));
            Assert.Same(VTInfo.NA, catalog.GetVTInfoByName("VT9"));
        }
    }
}
