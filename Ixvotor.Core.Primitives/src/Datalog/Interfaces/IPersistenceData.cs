namespace Ixvotor.Core.Datalog.Interfaces
{
    /// <summary>
    /// Data handed to <see cref="Ixvotor.Core.Primitives.IDatalog.Post"/>.
    /// </summary>
    public interface IPersistenceData
    {
    }
}
