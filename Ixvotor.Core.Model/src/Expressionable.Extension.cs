/*
 * Turns setting text into Expressionable values, finds $-prefixed variables and $[...] expressions
 * in text, and resolves every expression-bearing setting in a FlowCatalog. EvaluateAll builds one
 * variable map and passes it to per-kind Evaluate overloads. Each overload evaluates its fields,
 * runs the catalog's validator and throws IxvotorException "_70000" listing the errors. AC timings
 * first pass a sequential duplicate and adjacency check before their parallel evaluation. Then the
 * effective flow's conditions are evaluated, and each enabled function's parameters are synced,
 * evaluated and checked. Because Expressionable is a struct, every Evaluate returns the updated
 * copy and callers assign it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.VT;

namespace Ixvotor.Core.Model
{
    [DocBrowsable(DocBrowsableState.Never)]
    public static class Expressionable
    {
        /// <summary>
        /// Matches a variable reference such as "$Vdd", a dollar sign followed by an identifier;
        /// unanchored, so it also finds variables inside longer text.
        /// </summary>
        public const string VARIABLE_MATCH_PATTERN = @"\$[A-Za-z_][A-Za-z0-9_]*";
        /// <summary>
        /// Matches "$[...]" without nested brackets: "$[$a*2]" matches whole, while "$[a[0]]" does
        /// not match starting at its "$".
        /// </summary>
        public const string EXPRESSION_MATCH_PATTERN = @"\$\[[^\[\]]*\]";

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNaN(this Expressionable<double> expression)
        {
            // An unevaluated value reports false here, which also avoids the exception that
            // EvaluatedValue throws before evaluation.
            if (!expression.IsEvaluated)
            {
                return false;
            }
            return double.IsNaN(expression.EvaluatedValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNaN(this Expressionable<float> expression)
        {
            if (!expression.IsEvaluated)
            {
                return false;
            }
            return float.IsNaN(expression.EvaluatedValue);
        }

        /// <summary>
        /// Text that the evaluator accepts is computed with the variable map; any other text is
        /// parsed directly by Convert.ChangeType. The raw text is stored either way so the value
        /// can be re-evaluated later.
        /// </summary>
        public static Expressionable<T> To<T>(string value, Dictionary<string, decimal> variableMap)
            where T : IConvertible, IEquatable<T>, IComparable<T>
        {
            if (!string.IsNullOrWhiteSpace(value) && ExpressionEvaluator.CanEval(value))
            {
                return new Expressionable<T>((T)Convert.ChangeType(ExpressionEvaluator.Eval(value, variableMap), typeof(T)), value);
            }

            return new Expressionable<T>((T)Convert.ChangeType(value, typeof(T)), value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Expressionable<double> ToDouble(string value, Dictionary<string, decimal> variableMap)
        {
            if (!string.IsNullOrWhiteSpace(value) && ExpressionEvaluator.CanEval(value))
            {
                return new Expressionable<double>((double)ExpressionEvaluator.Eval(value, variableMap), value);
            }

            return new Expressionable<double>(Convert.ToDouble(value), value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Expressionable<int> ToInt32(string value, Dictionary<string, decimal> variableMap)
        {
            if (!string.IsNullOrWhiteSpace(value) && ExpressionEvaluator.CanEval(value))
            {
                return new Expressionable<int>((int)ExpressionEvaluator.Eval(value, variableMap), value);
            }

            // Non-expression text must be an integer literal: Convert.ToInt32("2.5") throws
            // FormatException.
            return new Expressionable<int>(Convert.ToInt32(value), value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Expressionable<uint> ToUInt32(string value, Dictionary<string, decimal> variableMap)
        {
            if (!string.IsNullOrWhiteSpace(value) && ExpressionEvaluator.CanEval(value))
            {
                return new Expressionable<uint>((uint)ExpressionEvaluator.Eval(value, variableMap), value);
            }

            return new Expressionable<uint>(Convert.ToUInt32(value), value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Expressionable<float> ToSingle(string value, Dictionary<string, decimal> variableMap)
        {
            if (!string.IsNullOrWhiteSpace(value) && ExpressionEvaluator.CanEval(value))
            {
                return new Expressionable<float>((float)ExpressionEvaluator.Eval(value, variableMap), value);
            }

            return new Expressionable<float>(Convert.ToSingle(value), value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CanEvaluate<T>(this Expressionable<T> exp) where T : IConvertible, IEquatable<T>, IComparable<T>
        {
            // Empty text has nothing to evaluate. A value that is not yet evaluated always
            // qualifies, even when its text is a plain number. An evaluated one is redone only
            // when its text passes the evaluator's check.
            if (string.IsNullOrEmpty(exp.Value))
            {
                return false;
            }

            if (!exp.IsEvaluated)
            {
                return true;
            }

            return CanEvaluate(exp.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Expressionable<T> Evaluate<T>(this Expressionable<T> exp, Dictionary<string, decimal> variableMap) where T : IConvertible, IEquatable<T>, IComparable<T>
        {
            // exp is a struct copy, so Evaluated changes only this copy; callers must use the
            // returned value.
            if (exp.CanEvaluate())
            {
                var resultValue = ExpressionEvaluator.Eval(exp.Value, variableMap);
                // For integer targets Convert.ChangeType rounds a fractional result to the nearest
                // value, ties to even: 2.7 becomes 3 and 2.5 becomes 2.
                exp.Evaluated((T)Convert.ChangeType(resultValue, typeof(T)));
            }
            return exp;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Expressionable<T> Evaluate<T>(this Expressionable<T> exp, FlowCatalog flowCatalog) where T : IConvertible, IEquatable<T>, IComparable<T>
        {
            if (exp.CanEvaluate())
            {
                // Same flow as the map overload, but the evaluator resolves variables through the
                // catalog itself.
                var resultValue = ExpressionEvaluator.Eval(exp.Value, flowCatalog);
                exp.Evaluated((T)Convert.ChangeType(resultValue, typeof(T)));
            }
            return exp;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CanEvaluate(string text)
        {
            return ExpressionEvaluator.CanEval(text);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryExtract(string text, int startAt, out string expression)
        {
            // The $[...] form is searched first, so in "$[$a+1]" the whole bracket is returned
            // rather than "$a". Each match is the first one at or after startAt, not necessarily
            // at startAt, and both Regex objects are built on every call.
            var expRegex = new Regex(EXPRESSION_MATCH_PATTERN);
            var expExpression = expRegex.Match(text, startAt);
            if (expExpression.Success)
            {
                expression = expExpression.Value;
                return true;
            }

            var valRegex = new Regex(VARIABLE_MATCH_PATTERN);
            var valExpress = valRegex.Match(text, startAt);
            if (valExpress.Success)
            {
                expression = valExpress.Value;
                return true;
            }

            expression = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ThrowValidateFailedException(List<string> errors)
        {
            // An empty list returns without throwing.
            if (errors.Count <= 0)
            {
                return;
            }

            StringBuilder str = new StringBuilder();
            foreach (var error in errors)
            {
                str.AppendLine(error);
            }
            // The messages are joined one per line into the inner exception, which is reported
            // under code "_70000".
            var ex = new Exception(str.ToString());
            throw new IxvotorException(Level.FatalError, Module.Core_Model, "_70000", ex);
        }

        private static void Evaluate(this BinningInfo binning, IModelValidator validator, Dictionary<string, decimal> variableMap)
        {
            // Results are assigned back because Expressionable is a struct, and validation runs
            // only after both limits are resolved so it sees evaluated values.
            binning.HighLimit = Evaluate(binning.HighLimit, variableMap);
            binning.LowLimit = Evaluate(binning.LowLimit, variableMap);
            if (!validator.Valid(binning, out var errors))
            {
                ThrowValidateFailedException(errors);
            }
        }

        //AcTiming must be sequentially executed.
        internal static void Evaluate(this List<ACTimingInfo> acTimings)
        {
            // Groups timings by name with the catalog's comparer, keeping only names used more
            // than once. Entries that share a name must not repeat a signal and must occupy
            // consecutive positions in the list.
            var names = acTimings.GroupBy(a => a.Name, FlowCatalog.NameComparer).Where(t => t.Count() > 1);

            foreach (var name in names)
            {
                var duplicatedSignals = name.SelectMany(t => t.Signals.Select(x => x.Name))
                                     .GroupBy(t => t, FlowCatalog.NameComparer)
                                     .Where(t => t.Count() > 1)
                                     .Select(t => t.Key);
                if (duplicatedSignals.Any())
                {
                    var duplicatedSignalsNames = string.Join(",", duplicatedSignals);
                    throw new IxvotorException(Level.FatalError, Module.Core_Model, "_70179", args: new object[] { name.Key, duplicatedSignalsNames });
                }

                // The positions of this name's entries in the list, sorted ascending.
                var indexsInFlow = name.Select(x => acTimings.IndexOf(x)).OrderBy(x => x).ToList();

                for (int i = 0; i < indexsInFlow.Count - 1; i++)
                {
                    int prevIndex = indexsInFlow[i];
                    int nextindex = indexsInFlow[i + 1];

                    // Example: entries at indices 2, 3 and 5 leave a gap between 3 and 5, so
                    // "_70180" is thrown with the 1-based positions 4 and 6.
                    if (nextindex - prevIndex != 1)
                    {
                        throw new IxvotorException(Level.FatalError, Module.Core_Model, "_70180", args: new object[] { name.Key, prevIndex + 1, nextindex + 1 });
                    }
                }
            }
        }

        /// <summary>
        /// Every timing edge is resolved first so the validator checks their numeric values
        /// together.
        /// </summary>
        private static void Evaluate(this ACTimingInfo acTiming, IModelValidator validator, Dictionary<string, decimal> variableMap)
        {
            acTiming.Period = Evaluate(acTiming.Period, variableMap);
            acTiming.DriveOn = Evaluate(acTiming.DriveOn, variableMap);
            acTiming.DriveData = Evaluate(acTiming.DriveData, variableMap);
            acTiming.DriveReturn = Evaluate(acTiming.DriveReturn, variableMap);
            acTiming.DriveOff = Evaluate(acTiming.DriveOff, variableMap);
            acTiming.Open = Evaluate(acTiming.Open, variableMap);
            acTiming.Close = Evaluate(acTiming.Close, variableMap);
            if (!validator.Valid(acTiming, out var errors))
            {
                ThrowValidateFailedException(errors);
            }
        }

        private static void Evaluate(this DCLevelInfo dcLevel, IModelValidator validator, Dictionary<string, decimal> variableMap)
        {
            dcLevel.VIH = Evaluate(dcLevel.VIH, variableMap);
            dcLevel.VIL = Evaluate(dcLevel.VIL, variableMap);
            dcLevel.VOH = Evaluate(dcLevel.VOH, variableMap);
            dcLevel.VOL = Evaluate(dcLevel.VOL, variableMap);
            if (!validator.Valid(dcLevel, out var errors))
            {
                ThrowValidateFailedException(errors);
            }
        }

        /// <summary>
        /// Only a Force whose text is an expression and that has been evaluated is unit-converted
        /// here, using obj.Unit. A plain numeric Force is left as is, and the original text is kept
        /// alongside the converted number.
        /// </summary>
        private static void EvaluateForce<TMode, TIRange>(IForceDefinition<TMode, TIRange> obj)
            where TMode : struct
            where TIRange : struct
        {
            // Unit convert
            if (obj.Force.IsExpression)
            {
                if (obj.Force.IsEvaluated)
                {
                    var oldVal = obj.Force.Value;
                    double value = IxvotorUnit.ConvertFrom(obj.Force, obj.Unit);
                    obj.Force = new Expressionable<double>(value, oldVal);
                }
            }
        }

        private static void Evaluate(this DpsInfo dps, IModelValidator validator, Dictionary<string, decimal> variableMap)
        {
            dps.Force = Evaluate(dps.Force, variableMap);
            dps.ClampMin = Evaluate(dps.ClampMin, variableMap);
            dps.ClampMax = Evaluate(dps.ClampMax, variableMap);
            // Conversion runs after evaluation and before validation, so the validator sees Force
            // in converted units; the PPMU overload follows the same order.
            EvaluateForce(dps);
            if (!validator.Valid(dps, out var errors))
            {
                ThrowValidateFailedException(errors);
            }
        }

        private static void Evaluate(this PpmuInfo ppmu, IModelValidator validator, Dictionary<string, decimal> variableMap)
        {
            ppmu.Force = Evaluate(ppmu.Force, variableMap);
            ppmu.ClampMin = Evaluate(ppmu.ClampMin, variableMap);
            ppmu.ClampMax = Evaluate(ppmu.ClampMax, variableMap);
            EvaluateForce(ppmu);
            if (!validator.Valid(ppmu, out var errors))
            {
                ThrowValidateFailedException(errors);
            }
        }

        private static void Evaluate(this VTInfo vt, IModelValidator validator, Dictionary<string, decimal> variableMap)
        {
            vt.Voltage = Evaluate(vt.Voltage, variableMap);
            vt.Resistance = Evaluate(vt.Resistance, variableMap);
            if (!validator.Valid(vt, out var errors))
            {
                ThrowValidateFailedException(errors);
            }
        }

        private static void Evaluate(this IFlowFunctionParameter parameter, Dictionary<string, decimal> variableMap)
        {
            // Only parameters holding Expressionable double, float or int are evaluated; any other
            // parameter type passes through unchanged.
            if (parameter is FlowFunctionParameter<Expressionable<double>> doubleParameter)
            {
                doubleParameter.Value = Evaluate(doubleParameter.Value, variableMap);
            }
            else if (parameter is FlowFunctionParameter<Expressionable<float>> floatParameter)
            {
                floatParameter.Value = Evaluate(floatParameter.Value, variableMap);
            }
            else if (parameter is FlowFunctionParameter<Expressionable<int>> intParameter)
            {
                intParameter.Value = Evaluate(intParameter.Value, variableMap);
            }
        }

        public static void Evaluate(this FlowFunctionNodeInfo function, FlowCatalog catalog, Dictionary<string, decimal> variableMap = null)
        {
            if (variableMap == null)
            {
                // Without a caller-supplied map, one is built from the catalog with argument true,
                // whereas EvaluateAll uses false.
                variableMap = catalog.GetVariableMap(true);
            }
            // Parameters are synced with the catalog before evaluation, so the loop below runs
            // over the synced list.
            FlowFunctionParametersSynchronizer.SyncParameters(function, catalog);

            var errors = new List<string>();
            foreach (var parameter in function.Parameters)
            {
                Evaluate(parameter, variableMap);
                if (!parameter.IsValid(out var err))
                {
                    // Failures are collected rather than thrown at once, so one exception reports
                    // every invalid parameter of this function together with its flow item name.
                    errors.Add("Flow item: " + function.Parent.Name + ", " + "Function: " + function.Name + ", parameters valid failed: " + err);
                }
            }

            if (errors.Any())
            {
                ThrowValidateFailedException(errors);
            }
        }

        public static void EvaluateAll(this FlowCatalog flowCatalog)
        {
            // Precompile the variables
            var variableMap = flowCatalog.GetVariableMap(false);
            var validator = flowCatalog.Validator;

            var binnings = flowCatalog.GetAll<BinningInfo>();
            // An exception thrown inside a Parallel.ForEach body reaches the caller wrapped in an
            // AggregateException, not as a bare IxvotorException.
            Parallel.ForEach(binnings, binning => Evaluate(binning, validator, variableMap));

            var acTimings = flowCatalog.GetAll<ACTimingInfo>();
            // ACTiming must be first evaluated in sequence !
            Evaluate(acTimings);
            Parallel.ForEach(acTimings, acTiming => Evaluate(acTiming, validator, variableMap));

            var dcLevels = flowCatalog.GetAll<DCLevelInfo>();
            Parallel.ForEach(dcLevels, dcLevel => Evaluate(dcLevel, validator, variableMap));

            var dpsList = flowCatalog.GetAll<DpsInfo>();
            Parallel.ForEach(dpsList, dps => Evaluate(dps, validator, variableMap));

            var ppmuList = flowCatalog.GetAll<PpmuInfo>();
            Parallel.ForEach(ppmuList, ppmu => Evaluate(ppmu, validator, variableMap));

            var vtList = flowCatalog.GetAll<VTInfo>();
            Parallel.ForEach(vtList, vt => Evaluate(vt, validator, variableMap));

            // Evaluate effective flow function parameters.
            var effectiveFlow = flowCatalog.GetEffectiveFlow();
            // Conditions are evaluated before the functions are collected; only functions with
            // IsEnabled set are evaluated.
            effectiveFlow.EvalAllCondition();

            var functions = effectiveFlow.Items.SelectMany(t => t.Functions.Where(f => f.IsEnabled));
            // The shared map is passed in, so the function overload does not build its own.
            Parallel.ForEach(functions, func => Evaluate(func, flowCatalog, variableMap));
        }
    }
}
