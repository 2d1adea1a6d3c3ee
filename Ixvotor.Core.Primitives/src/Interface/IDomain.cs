namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// Marks a pattern domain: one self-contained step of loading a pattern onto a slot (erase,
    /// CRC check, digital card power-up).
    /// </summary>
    public interface IDomain
    {
    }
}
