using Ixvotor.Core.Hardware.Utils;

namespace Ixvotor.Core.Hardware.Model.RegConfig
{
    /// <summary>
    /// TF_CFG register: where the test flow to start sits in the test item memory, 32 bits.
    /// </summary>
    public class TfxConfig
    {
        public int HeadOfCurrentTfInTestItemMem { get; set; }

        public int ExecutionDepthOfTestItemMemForCurrentTf { get; set; }

        /// <summary>
        /// u16 head, u16 depth (big-endian).
        /// </summary>
        public byte[] GetBytes()
        {
            return new CmdBuilder().U16(HeadOfCurrentTfInTestItemMem).U16(ExecutionDepthOfTestItemMemForCurrentTf).ToArray();
        }
    }
}
