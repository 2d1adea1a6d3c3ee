/*
 * Holds named, typed arguments for a flow function and the collection that groups them under a
 * tag. Each FlowFunctionParameter<T> keeps a name, a settable value and an optional validator.
 * FlowFunctionParameters holds the same parameter objects twice: in a list for enumeration and
 * formatting, and in a case-insensitive dictionary for the indexer, Get and Set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.Validation;

namespace Ixvotor.Core.Model.Flow
{
    public class FlowFunctionParameter<T> : IFlowFunctionParameter<T>
    {
        /// <summary>
        /// 参数校验器，该字段为null说明该参数不需要校验.
        /// </summary>
        private readonly IValidationProvider<T> _Validator;

        public string Name { get; }

        public T Value { get; set; }

        public FlowFunctionParameter(string name) : this(name, default(T))
        {
        }

        public FlowFunctionParameter(string name, T value)
        {
            this.Name = name;
            this.Value = value;
        }

        public FlowFunctionParameter(string name, T value, IValidationProvider<T> validator) : this(name, value)
        {
            this._Validator = validator;
        }

        /// <summary>
        /// Picks the text by the value's runtime type, in this order: an ICopiable gives its Name,
        /// and an IFormatter formats itself with the same separator. Anything else falls through to
        /// the enum or ToString case.
        /// </summary>
        public string Format(char separator = ',')
        {
            if (this.Value is ICopiable copiable)
            {
                return copiable.Name;
            }

            if (this.Value is IFormatter formatter)
            {
                return formatter.Format(separator);
            }

            // A null value gives null, not an empty string; an enum value gives its declared name.
            return this.Value is Enum value ? value.Format() : this.Value?.ToString();
        }

        /// <summary>
        /// With no validator the value passes and error is an empty string, not null.
        /// </summary>
        public bool IsValid(out string error)
        {
            if (this._Validator != null)
            {
                return this._Validator.IsValid(this.Value, out error);
            }

            error = string.Empty;
            return true;
        }

        public override string ToString()
        {
            return string.Format("{0}, Value: {1}", this.Name, this.Value);
        }
    }

    public class FlowFunctionParameters : IEnumerable<IFlowFunctionParameter>, IFormatter
    {
        private List<IFlowFunctionParameter> _Parameters;

        private string _Tag;
        private Dictionary<string, IFlowFunctionParameter> _ParameterByNameDictionary { get; }

        /// <summary>
        /// Lookup ignores case, so this["speed"] and this["Speed"] find the same parameter. An
        /// unknown name throws KeyNotFoundException.
        /// </summary>
        public IFlowFunctionParameter this[string name] { get { return this._ParameterByNameDictionary[name]; } }

        public string DisplayName { get { return this.Format(); } }

        public int Count { get { return this._Parameters.Count; } }

        public string Tag
        {
            get { return this._Tag; }
        }

        internal FlowFunctionParameters(string tag)
        {
            this._Tag = tag;
            this._Parameters = new List<IFlowFunctionParameter>();
            this._ParameterByNameDictionary = new Dictionary<string, IFlowFunctionParameter>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Two names that differ only by case, such as "X" and "x", make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        internal FlowFunctionParameters(string tag, params IFlowFunctionParameter[] parameters) : this(tag)
        {
            this._Parameters = parameters.ToList();
            this._ParameterByNameDictionary = parameters.ToDictionary(t => t.Name, t => t, StringComparer.OrdinalIgnoreCase);
        }

        public T Get<T>(string name)
        {
            // T must match the parameter's declared type exactly: a FlowFunctionParameter<int>
            // read with Get<long> throws InvalidCastException.
            return ((FlowFunctionParameter<T>)this[name]).Value;
        }

        public FlowFunctionParameters Set<T>(string name, T value)
        {
            // An unknown name already throws KeyNotFoundException from the indexer, so the
            // exception below covers a name that exists under a different T. Returning this lets
            // calls chain, as in Set("a", 1).Set("b", 2).
            if (this[name] is FlowFunctionParameter<T> param)
            {
                param.Value = value;
            }
            else
            {
                throw new InvalidOperationException($"Cannot find parameter, Name: {name}, Type: {typeof(T).Name}");
            }

            return this;
        }

        public string Format(char separator = ',')
        {
            // Each parameter must implement IFormatter or the cast throws InvalidCastException.
            // With values 1 and 2 the default gives "1,2".
            var items = this._Parameters.Select(t => ((IFormatter)t).Format(separator));
            return string.Join(separator.ToString(), items);
        }

        public IEnumerator<IFlowFunctionParameter> GetEnumerator()
        {
            foreach (var param in this._Parameters)
            {
                yield return param;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public override string ToString()
        {
            // With tag T this gives, for example, "T: a, Value: 1;b, Value: 2".
            return $"{this.Tag}: " + string.Join(";", this._Parameters.Select(t => t.ToString()));
        }
    }
}
