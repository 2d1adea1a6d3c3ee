/*
 * Finds the catalog entities of one kind whose expression fields refer to a given variable. The
 * public Detect chooses, from T's type name, a function that pulls the expression strings out of
 * each entity. It then keeps the entities in which any of those strings tokenizes to "$name". One
 * evaluator is created per detector and is used only for tokenizing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Common.Expressions;
using Ixvotor.Core.Model.Interfaces;

namespace Ixvotor.Core.Model.Variable
{
	[DocBrowsable(DocBrowsableState.Never)]
	class VariableDetector : IVariableDetector
	{
		private readonly FlowCatalog _catalog;
		private readonly IEvaluator<decimal> _evaluator;

		public VariableDetector(FlowCatalog catalog)
		{
			_catalog = catalog;
			_evaluator = EvaluatorFactory.Create();
		}

		public List<T> Detect<T>(string varName) where T : ICopiable<T>
		{
			// Dispatch uses the simple type name, so a type of a different namespace with one of
			// these names is also matched; any other name throws.
			var type = typeof(T).Name;
			var enums = _catalog.GetEnumerable<T>();

			switch (type)
			{
				case "ACTimingInfo":
					// If the as cast gives null, the extractor returns an empty array and the
					// entity is never selected.
					return Detect(_evaluator, enums, varName, x => ACTiming(x as ACTiming.ACTimingInfo));
				case "DCLevelInfo":
					return Detect(_evaluator, enums, varName, x => DCLevel(x as DCLevel.DCLevelInfo));
				case "VTInfo":
					return Detect(_evaluator, enums, varName, x => VT(x as VT.VTInfo));
				case "BinningInfo":
					return Detect(_evaluator, enums, varName, x => Binning(x as Binning.BinningInfo));
				case "PpmuInfo":
					return Detect(_evaluator, enums, varName, x => Forceable<Ppmu.PpmuMode, Ppmu.PpmuIRange>(x as Ppmu.PpmuInfo));
				case "DpsInfo":
					return Detect(_evaluator, enums, varName, x => Forceable<Dps.DpsMode, Dps.DpsIRange>(x as Dps.DpsInfo));
				default:
					throw new InvalidOperationException("Not support type: " + type);
			}
		}

		// NOTE: 透過 Lambda 的 Closure 來傳入相關閉包，避免物件的額外實作；唯在長時間下會有不少 Heap allocate
		private static List<T> Detect<T>(IEvaluator<decimal> evaluator, IEnumerable<T> entities, string varName, Func<T, string[]> getExpresses)
				where T : ICopiable<T>
		{
			// The filter runs once per entity and stops at the first expression that matches.
			return entities.Where(x => Detect(evaluator, varName, getExpresses(x))).ToList();
		}

		private static string[] ACTiming(ACTiming.ACTimingInfo acTiming)
		{
			if (acTiming == null) { return new string[0]; }

			return new[]
			{
				acTiming.Period.Value,
				acTiming.DriveOn.Value,
				acTiming.DriveData.Value,
				acTiming.DriveReturn.Value,
				acTiming.DriveOff.Value,
				acTiming.Open.Value,
				acTiming.Close.Value,
			};
		}

		private static string[] DCLevel(DCLevel.DCLevelInfo dcLevel)
		{
			if (dcLevel == null) { return new string[0]; }

			return new[]
			{
				dcLevel.VIH.Value,
				dcLevel.VIL.Value,
				dcLevel.VOH.Value,
				dcLevel.VOL.Value,
			};
		}

		private static string[] VT(VT.VTInfo vt)
		{
			if (vt == null) { return new string[0]; }

			return new[]
			{
				vt.Voltage.Value,
				vt.Resistance.Value,
			};
		}

		private static string[] Binning(Binning.BinningInfo binning)
		{
			if (binning == null) { return new string[0]; }

			return new[]
			{
				binning.HighLimit.Value,
				binning.LowLimit.Value,
			};
		}

		private static string[] Forceable<TMode, TIRange>(IForceDefinition<TMode, TIRange> obj)
				where TMode : struct
				where TIRange : struct
		{
			if (obj == null) { return new string[0]; }

			return new[]
			{
				 obj.Force.Value,
				 obj.ClampMin.Value,
				 obj.ClampMax.Value,
			};
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool Detect(IEvaluator<decimal> evaluator, string varName, string[] expresses)
		{
			// An entity with no expressions never matches.
			if (expresses.Length == 0) { return false; }

			return expresses.Any(x => Detect(evaluator, x, varName));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool Detect(IEvaluator<decimal> evaluator, string exp, string varName)
		{
			// Strings that CanEval rejects are skipped rather than tokenized.
			if (!ExpressionEvaluator.CanEval(exp)) { return false; }

			string evalExp = ExpressionEvaluator.ExtractExpression(exp);
			// Surrounding spaces and all leading '$' characters are removed before one '$' is
			// added back; " $Vdd ", "Vdd" and "$$Vdd" all become "$Vdd".
			varName = varName.Trim().TrimStart('$');
			string detectVariable = $"${varName}";

			// Whole tokens are compared, ignoring case, so "$vdd" matches "$VDD" but a longer
			// token that merely contains it does not.
			return evaluator.Tokenize(evalExp).Any(x => string.Equals(x, detectVariable, StringComparison.OrdinalIgnoreCase));
		}
	}  // End of class
}  // End of namespace
