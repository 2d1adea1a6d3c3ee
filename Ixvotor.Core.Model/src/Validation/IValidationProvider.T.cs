/*
 * Typed validation check returning pass or fail and an error text.
 */
namespace Ixvotor.Core.Model.Validation
{
    public interface IValidationProvider<T> : IValidationProvider
    {
        bool IsValid(T value, out string error);
    }
}
