/*
 * Checks the expression layer. ExpressionEvaluator evaluates "$name" and "$[...]" text against
 * either a catalog or a name-to-decimal map. Expressionable<T> wraps such text and gives a number
 * only after it is evaluated. FlowCatalog.EvaluateAll walks a whole program, evaluating and
 * range-checking each expression in it. ValidProgram builds a two-site catalog that passes
 * EvaluateAll as is, and the range theory breaks one value at a time and searches every reported
 * message for the expected text. The clamp test reads ranges from the catalog's Validator before
 * and after a config update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.VT;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public class ExpressionTests
    {
        [Fact]
        public void EvaluatorComputesBracketedExpressionsAndVariables()
        {
            var catalog = new FlowCatalog();
            catalog.Add(new VariableInfo("Vdd", 1.5));
            var map = new Dictionary<string, decimal> { ["a"] = 2m };

            // Precedence is standard: 2 * 3 is taken first, so 1 + 6 gives 7.
            Assert.Equal(7m, ExpressionEvaluator.Eval("$[1 + 2 * 3]"));
            // Variables come from the map by name. $a is 2, so -(2 * 2) gives -4, and the spaces
            // inside the brackets are accepted.
            Assert.Equal(-4m, ExpressionEvaluator.Eval("$[ -($a * 2) ]", map));
            // A lone $name with no brackets is looked up in the catalog, where Vdd was added as
            // 1.5.
            Assert.Equal(1.5m, ExpressionEvaluator.Eval("$Vdd", catalog));
            // TryEval converts to the requested type: $Vdd * 2 is 3.0, which is read back as the
            // int 3.
            Assert.True(ExpressionEvaluator.TryEval("$[$Vdd * 2]", catalog, out int doubled));
            Assert.Equal(3, doubled);
            // An unknown name makes TryEval return false instead of throwing.
            Assert.False(ExpressionEvaluator.TryEval("$Missing", catalog, out double _));
            // With throwException false, an unresolved name leaves the text unchanged. With true,
            // the same input throws.
            Assert.Equal("$[$b]", ExpressionEvaluator.Eval("$[$b]", map, throwException: false));
            Assert.ThrowsAny<Exception>(() => ExpressionEvaluator.Eval("$[$b]", map, throwException: true));
            // Detect reports each variable with the index where its dollar sign sits. In "$[
            // $a*$b_1 ]", $a starts at 3 and $b_1 at 6, and the underscore and digit count as part
            // of the name.
            Assert.Equal(new[] { ("a", 3), ("b_1", 6) }, ExpressionEvaluator.Detect("$[ $a*$b_1 ]").Select(t => (t.Name, t.IndexRange.Min)));
            // GetVariableValue throws IxvotorException for a name the catalog does not hold.
            Assert.Throws<IxvotorException>(() => catalog.GetVariableValue("Vcc"));
        }

        [Theory]
        [InlineData("$Vdd", true)]
        [InlineData("$[ $a + 1 ]", true)]
        [InlineData("1.2", false)]
        [InlineData("$a+1", false)]
        [InlineData(" $a", false)]
        public void CanEvalAcceptsOnlyOneVariableOrOneBracketedExpression(string text, bool expected)
        {
            // Only text that is wholly one $name or one $[...] qualifies. A plain number, $a
            // followed by more text and a leading space are all refused.
            Assert.Equal(expected, ExpressionEvaluator.CanEval(text));
        }

        [Fact]
        public void ExpressionableKeepsTheTextAndIsReadableOnlyOnceEvaluated()
        {
            var map = new Dictionary<string, decimal> { ["T"] = 20m };
            var period = new Expressionable<double>("$[$T / 8]");

            // Casting before Evaluate throws, because the value so far holds only text.
            Assert.Throws<InvalidOperationException>(() => (double)period);
            // Evaluate's result is assigned back. With T = 20, $T / 8 gives 2.5, and Value still
            // returns the original text.
            period = period.Evaluate(map);
            Assert.Equal(2.5, (double)period);
            Assert.Equal("$[$T / 8]", period.Value);
            // ToInt32 evaluates and then converts: 20 / 3 is about 6.67 and is read as 6, not 7.
            Assert.Equal(6, (int)Expressionable.ToInt32("$[$T / 3]", map));
            // Plain numeric text needs no variables and still goes through the same conversion.
            Assert.Equal(1.25f, (float)Expressionable.ToSingle("1.25", map));
            // A value built from a number carries no expression, so CanEvaluate is false.
            Assert.False(new Expressionable<double>(1.0).CanEvaluate());
            // Searching from index 0, TryExtract passes over the bare $a and returns the bracketed
            // "$[b]".
            Assert.True(Expressionable.TryExtract("x $a $[b]", 0, out string found));
            Assert.Equal("$[b]", found);
            Assert.True(new Expressionable<float>(float.NaN).IsNaN());
        }

        /// <summary>
        /// Builds a two-site catalog in which every expression resolves and every value lies in its
        /// allowed range, so EvaluateAll succeeds. The range theory changes one field of it at a
        /// time.
        /// </summary>
        private static FlowCatalog ValidProgram()
        {
            var catalog = ModelTestCatalog.TwoSites();
            catalog.Update(new[] { new VariableInfo("Vdd", 1.8), new VariableInfo("T", 20), new VariableInfo("I", 10) });
            var pins = catalog.CreateDummySignalGroup(new[] { "IO1" });
            catalog.Add(new BinningInfo { TestNo = 1, TestSuite = "S", LowLimit = 0f, HighLimit = new Expressionable<float>("$[$Vdd * 2]") });
            catalog.Add(new ACTimingInfo { Name = "AC", Period = new Expressionable<double>("$T"), Open = 2f, Close = 3f, SignalGroup = pins });
            catalog.Add(new DCLevelInfo { Name = "DC", VIH = new Expressionable<double>("$Vdd"), VIL = 0d, VOH = 1d, VOL = 0.5 });
            catalog.Add(new DpsInfo { Name = "DPS", Mode = DpsMode.FVMI_All, IRange = DpsIRange._2mA, Unit = "V", Force = new Expressionable<double>("$Vdd") });
            catalog.Add(new PpmuInfo { Name = "PPMU", Mode = PpmuMode.FIMV, IRange = PpmuIRange._20uA, Unit = "uA", Force = new Expressionable<double>("$I") });
            catalog.Add(new VTInfo("VT") { Voltage = 1d, Resistance = 80d });
            var flow = new FlowInfo("Main");
            var item = new FlowItemNodeInfo(flow) { Name = "Item" };
            // Delay[-5] is out of range but carries the condition Debug, so it stays disabled
            // unless that enable word is set.
            item.RestChildren(new[]
            {
                new FlowFunctionNodeInfo(item) { Type = "DefaultType", Name = "Delay[$T]" },
                new FlowFunctionNodeInfo(item) { Type = "DefaultType", Name = "Delay[-5]", Condition = "Debug" },
            });
            flow.RestChildren(new[] { item });
            catalog.Add(flow);
            return catalog;
        }

        [Fact]
        public void EvaluateAllEvaluatesEveryExpressionOfTheProgram()
        {
            var catalog = ValidProgram();

            catalog.EvaluateAll();

            Assert.Equal(3.6f, (float)catalog.GetAll<BinningInfo>()[0].HighLimit);
            Assert.Equal(20d, (double)catalog.GetByName<ACTimingInfo>("AC").Period);
            Assert.Equal(1.8, (double)catalog.GetByName<DCLevelInfo>("DC").VIH);
            Assert.Equal(1.8, (double)catalog.GetByName<DpsInfo>("DPS").Force);
            // The PPMU force of 10 with unit uA evaluates to 1e-5, which is compared to 12 decimal
            // places.
            Assert.Equal(1e-5, (double)catalog.GetByName<PpmuInfo>("PPMU").Force, 12);
            var delays = catalog.GetEffectiveFlow().Items[0].Functions;
            // Delay[$T] is parsed into a Delay(ms) parameter of 20.
            Assert.Equal(20, (int)delays[0].GetParameter<Expressionable<int>>("Delay(ms)"));
            // The Debug-conditioned delay stays disabled because no enable word was set.
            Assert.False(delays[1].IsEnabled);
        }

        // The "strobe" row failed before the mend: Open/Close were checked as double against float values, so never.
        [Theory]
        [InlineData("binning", "Low Limit")]
        [InlineData("period", "[Period(ns)] must be in [10, 16000000]")]
        [InlineData("strobe", "[Strobe Edge] must be in [0, 8)")]
        [InlineData("dcLevel", "VIL")]
        [InlineData("dps", "[Force] must be in [-8, 13]")]
        [InlineData("ppmu", "[Force] must be in [-5E-06, 5E-06]")]
        [InlineData("vt", "[Rload] must be a multiple of 40")]
        [InlineData("function", "[Delay(ms)] must be in [0, 2147483647]")]
        [InlineData("acOrder", "_70180: AC, 1, 3")]
        public void EvaluateAllRefusesValuesOutsideTheirRanges(string what, string error)
        {
            // Each case pushes exactly one value out of range in an otherwise valid program.
            var catalog = ValidProgram();
            switch (what)
            {
                case "binning": catalog.GetAll<BinningInfo>()[0].LowLimit = 9f; break;
                case "period": catalog.GetByName<ACTimingInfo>("AC").Period = 5d; break;
                case "strobe": catalog.GetByName<ACTimingInfo>("AC").Open = 8f; break;
                case "dcLevel": catalog.GetByName<DCLevelInfo>("DC").VIL = 2d; break;
                case "dps": catalog.GetByName<DpsInfo>("DPS").Force = 20d; break;
                // Switching to the 5 uA range makes the existing 10 uA force too large for
                // [-5E-06, 5E-06].
                case "ppmu": catalog.GetByName<PpmuInfo>("PPMU").IRange = PpmuIRange._5uA; break;
                case "vt": catalog.GetByName<VTInfo>("VT").Resistance = 50d; break;
                // Setting Debug enables Delay[-5], whose negative delay is then checked against
                // [0, 2147483647].
                case "function": catalog.GetEffectiveFlow().ResetEnableWords(new List<string> { "Debug" }); break;
                // AC is added twice with Other between, so the duplicate sits first and third, and
                // the expected message lists AC with 1 and 3.
                case "acOrder": catalog.Update(new[] { new ACTimingInfo { Name = "AC" }, new ACTimingInfo { Name = "Other" }, new ACTimingInfo { Name = "AC" } }); break;
            }

            var exception = Assert.ThrowsAny<Exception>(() => catalog.EvaluateAll());
            // EvaluateAll may report several failures in an AggregateException. Flattening it and
            // also reading each inner message lets the match succeed whether the text is on the
            // thrown exception, inside a nested aggregate, or one level below.
            var messages = (exception is AggregateException aggregate ? aggregate.Flatten().InnerExceptions : (IEnumerable<Exception>)new[] { exception })
                .SelectMany(t => new[] { t.Message, t.InnerException?.Message });
            Assert.Contains(messages, m => m != null && m.Contains(error));
        }

        [Fact]
        public void ClampRangesFollowTheModeRangeAndVoltageSetting()
        {
            var catalog = new FlowCatalog();
            var validator = catalog.Validator;

            // For the 2 mA range, 0.003 lies outside the FVMI clamp range, while 13.7 is accepted
            // in FIMV.
            Assert.False(validator.GetValidDPSClampRange(DpsMode.FVMI, DpsIRange._2mA).IsInRange(0.003));
            Assert.True(validator.GetValidDPSClampRange(DpsMode.FIMV, DpsIRange._2mA).IsInRange(13.7));
            Assert.True(validator.GetValidPPMUClampRange(PpmuMode.FVMI, PpmuIRange._5uA).IsInRange(5e-6));
            // Turning HighVoltageMode off narrows the PPMU FIMV clamp, so 13.7 is refused. The
            // Validator is read from the catalog again after the update.
            catalog.UpdateConfig(new Dictionary<string, string> { ["HighVoltageMode"] = "False" });
            Assert.False(catalog.Validator.GetValidPPMUClampRange(PpmuMode.FIMV, PpmuIRange._5uA).IsInRange(13.7));
        }
    }
}
