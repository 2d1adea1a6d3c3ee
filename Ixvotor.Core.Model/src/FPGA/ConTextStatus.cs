/*
 * Init, Changed and Keep have the implicit values 0, 1 and 2.
 */
namespace Ixvotor.Core.Model.FPGA
{
    public enum ConTextStatus
    {
        Init,
        Changed,
        Keep
    }
}
