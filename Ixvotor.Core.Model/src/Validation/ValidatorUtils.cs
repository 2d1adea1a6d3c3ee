/*
 * Builds range validators whose bounds are wrapped in Expressionable<T>, so they check
 * Expressionable<T> values. The T of the bounds fixes the validator's type, and ModelValidator
 * only runs a validator whose type matches the field; this is why Build casts the strobe-edge
 * bounds to float.
 */
using System;
using System.Runtime.CompilerServices;

namespace Ixvotor.Core.Model.Validation
{
    /// <summary>
    /// The utils for <see cref="IValidationProvider"/>.
    /// </summary>
    public static class ValidatorUtils
    {
        /// <summary>
        /// A shorthand method to create <see cref="RangeValidationProvider{T}"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RangeValidationProvider<Expressionable<T>> CreateExpressionableRangeValidator<T>(string field, T min, T max, bool minEquals = true, bool maxEquals = true,
            Func<Expressionable<T>, bool> exceptValidtor = null) where T : IConvertible, IEquatable<T>, IComparable<T>
        {
            var expressionableMin = new Expressionable<T>(min);
            var expressionableMax = new Expressionable<T>(max);
            return new RangeValidationProvider<Expressionable<T>>(field, expressionableMin, expressionableMax, minEquals, maxEquals, exceptValidtor);
        }
    }
}
