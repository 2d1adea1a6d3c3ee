using System;
using Ixvotor.Core.Model;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Extend
{
    /// <summary>
    /// Ixvotor Code Attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class IxvotorCodeAttribute : Attribute
    {
        /// <summary>
        /// Lifetime defaults to Simple when the attribute does not set it.
        /// </summary>
        public IxvotorCodeAttribute()
        {
            Lifetime = IxvotorCodeLifetime.Simple;
        }

        /// <summary>
        /// Liftime of Ixvotor Code. Default = Simple
        /// </summary>
        public IxvotorCodeLifetime Lifetime { get; set; }

        /// <summary>
        /// Display Name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Author
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Edit Time
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// Program Name
        /// </summary>
        public string Program { get; set; }

        /// <summary>
        /// Descript
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// Declare Ixvotor Pattern Files
    /// </summary>
    [Obsolete]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class IxvotorPatternDeclareAttribute : Attribute
    {
        /// <summary>
        /// Pattern names
        /// </summary>
        public string[] PatternNames { get; set; }

        public IxvotorPatternDeclareAttribute()
        {
        }

        /// <summary>
        /// Each argument becomes one pattern name, in the order given.
        /// </summary>
        public IxvotorPatternDeclareAttribute(params string[] code)
        {
            PatternNames = code;
        }
    }

    /// <summary>
    /// incase test or staging
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class IxvotorTestCaseAttribute : Attribute
    {
        public IxvotorTestCaseAttribute() { }

        /// <summary>
        /// Display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Descript
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Pattern names
        /// </summary>
        public string[] Patterns { get; set; }
    }
}
