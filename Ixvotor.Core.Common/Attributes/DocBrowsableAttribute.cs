using System;

namespace Ixvotor.Core.Common.Attributes
{
    /// <summary>
    /// Marks how a type or member shows in the generated user documentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class DocBrowsableAttribute : Attribute
    {
        public DocBrowsableAttribute(DocBrowsableState state)
        {
            State = state;
        }

        public DocBrowsableState State { get; }
    }
}
