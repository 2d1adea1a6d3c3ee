/*
 * A named numeric variable whose value is always held as a decimal, with Type recording whether it
 * came from an int or a double.
 */
using System;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Model
{
	[Storable]
	public class VariableInfo : ICopiable<VariableInfo>
	{

		public Guid Guid { get; set; }

		public string Name { get; set; }

		public VariableType Type { get; set; }

		public decimal Value { get; set; }

		public VariableInfo() => Guid = Guid.NewGuid();

		public VariableInfo(string name, double value) : this()
		{
			Name = name;
			// The cast throws OverflowException for NaN, infinity or a magnitude beyond the
			// decimal range.
			Value = (decimal)value;
			Type = VariableType.Double;
		}

		public VariableInfo(string name, int value) : this()
		{
			Name = name;
			Value = (decimal)value;
			Type = VariableType.Int;
		}

		public VariableInfo Clone()
		{
			return DataHelper.Copy(this);
		}

		/// <summary>
		/// Protected so that derived classes can reuse the same field copy.
		/// </summary>
		protected void UpdatePayloadFieldsFrom(VariableInfo source)
		{
			Guid = source.Guid;
			Name = source.Name;
			Type = source.Type;
			Value = source.Value;
		}

		public void CopyFrom(VariableInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public void UpdateFrom(VariableInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public override string ToString()
		{
			return $"Variable: {Name}, Type: {Type}";
		}

	}  // End of class
}  // End of namespace
