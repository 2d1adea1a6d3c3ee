/*
 * Holds a setting's raw text together with an optional evaluated value of TValue. Setting Value
 * clears the evaluated state, and Evaluated(...) sets it again. Reading EvaluatedValue before
 * evaluation throws InvalidOperationException, so CompareTo and the conversion to TValue throw
 * too. IsExpression tests the whole text against anchored patterns. Equality compares the text,
 * the evaluated value and the flag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ixvotor.Core.Model
{
    public struct Expressionable<TValue> : IFormatter, IEquatable<Expressionable<TValue>>, IComparable<Expressionable<TValue>> 
        where TValue : IConvertible, IEquatable<TValue>, IComparable<TValue>
    {
        private string _Value;
        public string Value
        {
            get => _Value;
            set
            {
                _Value = value;
                // New text invalidates the old result, so a stale number is never read for changed
                // text.
                _IsEvaluated = false;
            }
        }

        private TValue _EvaluatedValue;
        public TValue EvaluatedValue
        {
            get
            {
                if (!_IsEvaluated)
                {
                    throw new InvalidOperationException("The value is not evaluated!");
                }
                return _EvaluatedValue;
            }
            private set => _EvaluatedValue = value;
        }

        private bool _IsEvaluated;
        public bool IsEvaluated
        {
            get => _IsEvaluated;
            private set => _IsEvaluated = value;
        }

        /// <summary>
        /// The patterns are anchored: "$Vdd" and "$[2*$a]" qualify, but "$Vdd+1" matches neither
        /// and gives false.
        /// </summary>
        public bool IsExpression => !string.IsNullOrWhiteSpace(_Value)
            && (Regex.IsMatch(_Value, VARIABLE_PATTERN)
            || Regex.IsMatch(_Value, EXPRESSION_PATTERN));

        public Expressionable(TValue value)
        {
            // The text comes from the value's ToString, so a plain number starts out both raw and
            // evaluated.
            _Value = value.ToString();
            _IsEvaluated = true;
            _EvaluatedValue = value;
        }

        public Expressionable(TValue value, string raw)
        {
            _Value = raw;
            _IsEvaluated = true;
            _EvaluatedValue = value;
        }

        public Expressionable(string raw)
        {
            _Value = raw;
            _IsEvaluated = false;
            // The default value stays unreadable until Evaluated is called.
            _EvaluatedValue = default;
        }

        public void Evaluated(TValue value)
        {
            _IsEvaluated = true;
            // The text is left unchanged. On a struct copy this updates only that copy.
            _EvaluatedValue = value;
        }

        private const string VARIABLE_PATTERN = @"^\$[A-Za-z_][A-Za-z0-9_]*$";
        private const string EXPRESSION_PATTERN = @"^\$\[[^\[\]]*\]$";


        public override string ToString()
        {
            if (!_IsEvaluated)
            {
                return _Value;
            }

            // Once evaluated, the value is shown instead of the text: "$[2*3]" evaluated to 6.0
            // prints "6".
            return _EvaluatedValue.ToString();
        }

        /// <summary>
        /// A single value has nothing to separate, so this is the ToString text.
        /// </summary>
        public string Format(char separator = ',')
        {
            return ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is Expressionable<TValue> other)
            {
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Built from the same three parts that Equals compares.
            return $"{_Value}_{_EvaluatedValue}_{_IsEvaluated}".GetHashCode();
        }

        public bool Equals(Expressionable<TValue> other)
        {
            return _Value == other._Value
                && Comparer<TValue>.Default.Compare(_EvaluatedValue, other._EvaluatedValue) == 0
                && _IsEvaluated == other._IsEvaluated;
        }

        public int CompareTo(Expressionable<TValue> other)
        {
            // Throws InvalidOperationException if either side is unevaluated.
            return EvaluatedValue.CompareTo(other.EvaluatedValue);
        }

        public static implicit operator TValue(Expressionable<TValue> expressionValue)
        {
            // Throws InvalidOperationException for an unevaluated instance.
            return expressionValue.EvaluatedValue;
        }

        public static implicit operator Expressionable<TValue>(TValue value)
        {
            // Wraps the value as already evaluated, with its ToString text as the raw value.
            return new Expressionable<TValue>(value);
        }

        public static bool operator !=(Expressionable<TValue> x, Expressionable<TValue> y)
        {
            return !x.Equals(y);
        }
        public static bool operator ==(Expressionable<TValue> x, Expressionable<TValue> y)
        {
            return x.Equals(y);
        }
    }
}
