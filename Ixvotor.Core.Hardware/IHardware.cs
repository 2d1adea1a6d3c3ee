namespace Ixvotor.Core.Hardware
{
    /// <summary>
    /// An instrument encoder: turns instrument settings into tester commands (see
    /// <see cref="HardwareOpcodes"/>) and parses the replies the services read.
    /// </summary>
    public interface IHardware
    {
    }
}
