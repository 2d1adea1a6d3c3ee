namespace Ixvotor.Core.Datalog.Interfaces
{
    /// <summary>
    /// Topic under which <see cref="Ixvotor.Core.Primitives.IDatalog.Post"/> files a piece of
    /// persisted data.
    /// </summary>
    public class PersistenceTopic
    {
    }
}
