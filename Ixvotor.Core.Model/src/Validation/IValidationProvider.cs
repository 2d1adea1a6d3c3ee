namespace Ixvotor.Core.Model.Validation
{
    /// <summary>
    /// Common base of the validation rules, so rules for different value types can be kept in one
    /// map; the typed check is <see cref="IValidationProvider{T}.IsValid"/>.
    /// </summary>
    public interface IValidationProvider
    {
    }
}
