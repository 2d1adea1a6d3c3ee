/*
 * Flow run commands None through Continue, with explicit values 0 to 4.
 */
namespace Ixvotor.Core.Model.Flow
{
    public enum FlowRunAction
    {
        None = 0x0,
        Run = 0x1,
        Stop = 0x2,
        Pause = 0x3,
        Continue = 0x4
    }
}
