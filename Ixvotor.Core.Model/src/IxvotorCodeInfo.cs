/*
 * Describes a code class: its identity, descriptive text fields, lifetime, reflected type and the
 * test cases that belong to it. Clone is handed to DataHelper.Copy. CopyFrom and UpdateFrom both
 * run the same private payload copy. That copy rebuilds the test-case list so that every copied
 * case points back to this object as its parent rather than to the source.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
	[Storable]
	[DocBrowsable(DocBrowsableState.Never)]
	public sealed class IxvotorCodeInfo : ICopiable<IxvotorCodeInfo>
	{
		public Guid Guid { get; set; }
		public string Name { get; set; }
		public string Author { get; set; }
		public string Time { get; set; }
		public string Program { get; set; }
		public string Description { get; set; }

		public IxvotorCodeLifetime Lifetime { get; set; }

		public Type CodeClassType { get; set; }

		public List<IxvotorCodeTestCaseInfo> TestCases { get; set; }

		/// <summary>
		/// A new instance gets a fresh Guid and defaults to Singleton lifetime. TestCases starts as
		/// an empty list, so callers can add to it without a null check.
		/// </summary>
		public IxvotorCodeInfo()
		{
			Guid = Guid.NewGuid();
			Lifetime = IxvotorCodeLifetime.Singleton;
			TestCases = new List<IxvotorCodeTestCaseInfo>();
		}

		public IxvotorCodeInfo Clone()
		{
			return DataHelper.Copy(this);
		}

		private void UpdatePayloadFieldsFrom(IxvotorCodeInfo source)
		{
			// The target takes over the source's Guid, so after a copy both objects share one
			// identity.
			Guid = source.Guid;
			Name = source.Name;
			Author = source.Author;
			Time = source.Time;
			Program = source.Program;
			Description = source.Description;
			CodeClassType = source.CodeClassType;

			// The copies are built with this object as Parent. Throws if
			// source.TestCases is null.
			TestCases = source.TestCases.CopyList(t => new IxvotorCodeTestCaseInfo(this));
		}

		public void CopyFrom(IxvotorCodeInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public void UpdateFrom(IxvotorCodeInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public override string ToString()
		{
			// Shows an empty type when CodeClassType is null.
			return $"Ixvotor Code: {Name}, Type: {CodeClassType?.Name}, Desc: {Description}";
		}

	}  // End of class
}  // End of namespace
