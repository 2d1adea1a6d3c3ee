namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// 测试消息信息
    /// </summary>
    public class PatternMsgInfo
    {
        /// <summary>
        /// 头部
        /// </summary>
        public byte[] headmsg;

        /// <summary>
        /// 内容体
        /// </summary>
        public byte[] byteArray;

        /// <summary>
        /// 数据
        /// </summary>
        public byte[][] msgdata;

        /// <summary>
        /// Test消息
        /// </summary>
        /// <param name="headmsg">头部</param>
        /// <param name="byteArray">内容体</param>
        /// <param name="msgdata">数据</param>
        public PatternMsgInfo(byte[] headmsg, byte[] byteArray, byte[][] msgdata)
        {
            // The arrays are stored by reference, not copied, so later changes made by the caller
            // show up here; null is kept as given.
            this.headmsg = headmsg;
            this.byteArray = byteArray;
            // Each data block is its own array, so blocks may differ in length.
            this.msgdata = msgdata;
        }

    }
}
