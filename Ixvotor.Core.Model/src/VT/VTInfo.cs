/*
 * A named VT setting with a voltage and a resistance, both expressionable values with declared
 * ranges. Two shared instances, NA and Clear, carry the VTMode names. IsClearMode and IsNAMode
 * compare Name to these with an ordinal, case-sensitive check. Copying goes through one payload
 * method used by both CopyFrom and UpdateFrom.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Expressions;
using Ixvotor.Core.Model.Validation;

namespace Ixvotor.Core.Model.VT
{
	[Storable]
	public sealed class VTInfo : ICopiable<VTInfo>
	{

		public static readonly VTInfo NA = new VTInfo(VTMode.NA.ToString());
		public static readonly VTInfo Clear = new VTInfo(VTMode.Clear.ToString());

		public System.Guid Guid { get; set; }
		public string Name { get; set; }

		[Range("[0, 5]")]
		public Expressionable<double> Voltage { get; set; }

		[Range("[0, 10000]")]
		public Expressionable<double> Resistance { get; set; }

		/// <summary>
		/// Only the name is compared, so any VTInfo whose Name equals Clear's name counts as clear
		/// mode, whatever its voltage and resistance.
		/// </summary>
		public bool IsClearMode => System.StringComparer.Ordinal.Equals(Name, Clear.Name);
		public bool IsNAMode => System.StringComparer.Ordinal.Equals(Name, NA.Name);

		public VTInfo()
		{
			Guid = System.Guid.NewGuid();
			// Both values start at 0.0, which lies inside their declared ranges.
			Voltage = new Expressionable<double>(0.0);
			Resistance = new Expressionable<double>(0.0);
		}

		public VTInfo(string name): this()
		{
			Name = name;
		}

		public VTInfo Clone()
		{
			return DataHelper.Copy(this);
		}

		private void UpdatePayloadFieldsFrom(VTInfo source)
		{
			Guid = source.Guid;
			Name = source.Name;

			Voltage = source.Voltage;
			Resistance = source.Resistance;
		}

		public void CopyFrom(VTInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public void UpdateFrom(VTInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public override string ToString()
		{
			return "VT: " + Name;
		}
		
	}  // End of class
}  // End of namespace
