/*
 * Describes one test case of a code class: its name, its pattern names, a description and the
 * reflected method that runs it. Parent is set once in the constructor and has no setter. Clone
 * therefore gives DataHelper.Copy a factory that builds the copy under the same parent, and the
 * payload copy leaves Parent untouched.
 */
using System;
using System.Linq;
using System.Reflection;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
	[DocBrowsable(DocBrowsableState.Never)]
	public sealed class IxvotorCodeTestCaseInfo : ICopiable<IxvotorCodeTestCaseInfo>
	{
		public Guid Guid { get; set; }
		public string Name { get; set; }
		public string[] Patterns { get; set; }
		public string Description { get; set; }
		public MethodInfo MethodInfo { get; set; }

		public IxvotorCodeInfo Parent { get; }

		public IxvotorCodeTestCaseInfo(IxvotorCodeInfo parent)
		{
			Guid = Guid.NewGuid();
			Parent = parent;
		}

		public IxvotorCodeTestCaseInfo Clone()
		{
			return DataHelper.Copy(this, t => new IxvotorCodeTestCaseInfo(t.Parent));
		}

		private void UpdatePayloadFieldsFrom(IxvotorCodeTestCaseInfo source)
		{
			Guid = source.Guid;
			Name = source.Name;
			// The array is copied, so later edits to the source's array do not show up here; a
			// null array stays null.
			Patterns = source.Patterns?.ToArray();
			Description = source.Description;
			// The same MethodInfo reference is shared by both objects.
			MethodInfo = source.MethodInfo;
		}

		public void CopyFrom(IxvotorCodeTestCaseInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public void UpdateFrom(IxvotorCodeTestCaseInfo source)
		{
			UpdatePayloadFieldsFrom(source);
		}

		public override string ToString()
		{
			return $"Test Case: {Name}, Desc: {Description}";
		}

	}  // End of class 
}  // End of namespace
