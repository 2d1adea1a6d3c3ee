/*
 * Pairs a name with the character span it covers, starting at start.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
	[DocBrowsable(DocBrowsableState.Never)]
	public class VarSegment
	{
		public string Name { get; }
		public RangeInt IndexRange { get; }
		public VarSegment(string name, int start)
		{
			Name = name;
			// Max is one past the last character; "abc" at 4 covers indexes 4 to 6, so Min is 4
			// and Max is 7.
			IndexRange = new RangeInt { Min = start, Max = start + name.Length };
		}

		public override string ToString()
		{
			return $"{Name} {IndexRange}";
		}

	}  // End of class
}  // End of namespace
