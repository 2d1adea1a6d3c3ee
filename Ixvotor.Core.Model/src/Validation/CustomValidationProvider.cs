/*
 * Adapts a predicate and a message template to IValidationProvider.
 */
using System;

namespace Ixvotor.Core.Model.Validation
{
	public class CustomValidationProvider<T> : IValidationProvider<T>
	{
		public Func<T, bool> ValidatorFunc { get; }
		public string ValidationMessage { get; }

		public CustomValidationProvider(Func<T, bool> validatorFunc, string message)
		{
			ValidatorFunc = validatorFunc;
			ValidationMessage = message;
		}

		public bool IsValid(T value, out string error)
		{
			if (!ValidatorFunc(value))
			{
				// The message is a format string with the value as {0}; for example, "Bad value
				// {0}" with 7 gives "Bad value 7".
				error = string.Format(ValidationMessage, value);
				return false;
			}

			error = string.Empty;
			return true;
		}
	}
}
