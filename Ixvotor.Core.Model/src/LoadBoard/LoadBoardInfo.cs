/*
 * Holds a load board's fixed number and a relay-enable flag that Initialize resets to false.
 */
using Newtonsoft.Json;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.LoadBoard
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class LoadBoardInfo
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int No
        {
            get;
        }
        public bool RelayEnable
        {
            get; set;
        }

        public LoadBoardInfo(int no)
        {
            No = no;
        }

        public void Initialize()
        {
            RelayEnable = false;
        }
    }

}
