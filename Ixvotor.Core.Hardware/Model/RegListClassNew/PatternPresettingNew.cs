using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware.Utils;

namespace Ixvotor.Core.Hardware.Model.RegListClassNew
{
    /// <summary>
    /// Presetting table split into pages of at most <c>pageCount</c> patterns, one command per
    /// page: <c>0x0E 0xE6 0x07 page(u16) count(u16)</c> then, per pattern, its presetting data and
    /// its driver data. count is twice the number of patterns in the page, as in the one-command
    /// table <c>0x0E 0xE6 0x06</c>.
    /// </summary>
    public class PatternPresettingNew
    {
        private readonly int _pageCount;

        private readonly List<PatternPresettingCmdItem> _items = new List<PatternPresettingCmdItem>();

        public PatternPresettingNew(int pageCount)
        {
            _pageCount = pageCount;
        }

        public void SetkPatternItem(PatternPresettingCmdItem item)
        {
            _items.Add(item);
        }

        public List<byte[]> GetCmd()
        {
            var cmds = new List<byte[]>();
            for (int page = 0; page * _pageCount < _items.Count; page++)
            {
                var pageItems = _items.Skip(page * _pageCount).Take(_pageCount).ToList();
                var cmd = new CmdBuilder(HardwareOpcodes.CONFIG_WRITE).U8(HardwareOpcodes.CONFIG_PRESETTING_PAGE).U16(page).U16(pageItems.Count * 2);
                foreach (var item in pageItems)
                {
                    cmd.Bytes(item.PreSetting).Bytes(item.PatDriver);
                }
                cmds.Add(cmd.ToArray());
            }
            return cmds;
        }
    }
}
