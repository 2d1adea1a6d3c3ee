/*
 * Marker attribute with no members, allowed once per class and not inherited; it is applied to
 * model classes such as VTInfo and VariableInfo.
 */
using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	[DocBrowsable(DocBrowsableState.Never)]
	sealed class StorableAttribute : Attribute
	{
	}
}
