using System;

namespace Ixvotor.Core.Common.Attributes
{
    /// <summary>
    /// Another text under which an enum member is written (for example "5uA" for _5uA). A member
    /// may carry several; when two members share a text, the one marked Default wins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class AliasNameAttribute : Attribute
    {
        public AliasNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The preferred member for this text.
        /// </summary>
        public bool Default { get; set; }

        public string Description { get; set; }
    }
}
