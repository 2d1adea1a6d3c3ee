/*
 * Holds one pattern's pin names and parsed vector lines, along with flags and labels, and turns
 * them into text or lookup forms. ToFile walks PatternLineMsgs in order and writes a vector block.
 * Each line's order prefix depends on its op code, and REPEAT and SEND lines are repeated by their
 * count. GetVectorCycleDic regroups the same lines by row. Clone builds a copy that shares pin
 * names and line objects but gets its own cycle index, and the constructor ties PatternCycleIndex
 * to the pattern name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Json文件的Pattern的数据
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class PatternPreHandleInfo : IPatternNameProperty, ICloneable
    {
        public List<PatternPreHandleInfo> Childs = new List<PatternPreHandleInfo>();

        public List<string> PinNames { get; set; } = new List<string>();
        public ObservableCollection<PatternLineMsg> PatternLineMsgs { get; set; } = new ObservableCollection<PatternLineMsg>();
        public bool Visiable { get; set; } = true;
        public List<string> StartLabel { get; set; } = new List<string>();
        public List<string> NormalLabel { get; set; } = new List<string>();

        public PatternPreHandleInfo(string patternName)
        {
            PatternName = patternName;
            // The cycle index is created under the same name, so every new instance has one; Clone
            // later replaces it with a clone of the source's index.
            PatternCycleIndex = new PatternCycleIndex(patternName);
        }

        public DateTime LastWriteTime { get; set; }

        public string PatternName { get; set; }

        public PatternType PatternType { get; set; }

        public bool ShouldChangeCap { get; set; }

        public bool HasLoop { get; set; } = false;
        public bool IsChild { get; set; }
        /// <summary>
        /// Left out of JSON serialization, so this index is not part of the serialized pattern
        /// data.
        /// </summary>
        [JsonIgnore]
        public PatternCycleIndex PatternCycleIndex { get; set; }

        public void ToFile(string path)
        {
            using TextWriter tw = new StreamWriter(path);
            // The header lists $tset and then the pins in PinNames order, e.g. pins A and B give
            // "vector ($tset,A,B)"; each body line's Msg characters follow the same column order.
            tw.WriteLine("vector ($tset," + string.Join(",", PinNames) + ")");
            tw.WriteLine("{");
            foreach (PatternLineMsg patternLine in PatternLineMsgs)
            {
                string orderContent = string.Empty;
                // CAP lines use CapValue as the whole prefix; SEND-family lines use the op code
                // name alone; all other lines combine op code and count.
                if (patternLine.PatternKeyWord == OpCode.CAP)
                {
                    orderContent = patternLine.CapValue;
                }
                //SEND\SEND_A\SEND_B\SEND_C 这些已经都是完整的Order内容了
                else if (patternLine.PatternKeyWord.ToString().StartsWith("SEND", StringComparison.OrdinalIgnoreCase))
                {
                    //为了兼容之前的写法，如果是可能是INTEGER，ULONG，GROUP，会已经下载下去之前已经是正确的了
                    var opPre = patternLine.PatternKeyWord == OpCode.NONE ? "" : patternLine.PatternKeyWord.ToString();
                    var opCodeValue = patternLine.KeyWordValue == 1 ? "" : patternLine.KeyWordValue.ToString();
                    orderContent = opPre ?? "";
                }
                else
                {
                    // A NONE op code contributes an empty word and a count of 1 is dropped, so
                    // REPEAT with 5 gives "REPEAT 5", REPEAT with 1 gives "REPEAT " and NONE with
                    // 1 gives a single space.
                    string pattern_keyword = patternLine.PatternKeyWord == OpCode.NONE ? "" : patternLine.PatternKeyWord.ToString();
                    string keyword_value = patternLine.KeyWordValue == 1 ? "" : patternLine.KeyWordValue.ToString();
                    orderContent = pattern_keyword + " " + keyword_value;
                }
                // REPEAT with a CapValue overrides the prefix with that value and is expanded into
                // KeyWordValue identical lines instead of one REPEAT line; a null CapValue also
                // enters here and yields an empty prefix.
                if (patternLine.PatternKeyWord == OpCode.REPEAT && patternLine.CapValue != string.Empty)
                {
                    orderContent = patternLine.CapValue ?? "";
                    for (int i = 0; i < patternLine.KeyWordValue; i++)
                    {
                        // Each line is the prefix, the fixed >TS1 token, the Msg characters
                        // separated by spaces and the row index as a trailing comment, e.g. prefix
                        // X, Msg "01HL" on row 7 gives "X >TS1 0 1 H L; //7".
                        tw.WriteLine($"{orderContent} >TS1 {string.Join<char>(" ", patternLine.Msg)}; //{patternLine.RowIndex}");
                    }
                }
                else if (patternLine.PatternKeyWord.ToString().StartsWith("SEND", StringComparison.OrdinalIgnoreCase))
                {
                    // SEND lines are also written KeyWordValue times, so a count of 0 or less
                    // writes nothing for that line.
                    for (int i = 0; i < patternLine.KeyWordValue; i++)
                    {
                        tw.WriteLine($"{orderContent} >TS1 {string.Join<char>(" ", patternLine.Msg)}; //{patternLine.RowIndex}");
                    }
                }
                else
                {
                    tw.WriteLine($"{orderContent} >TS1 {string.Join<char>(" ", patternLine.Msg)}; //{patternLine.RowIndex}");
                }
            }
            tw.WriteLine("}");
        }

        public void ToFile(string path, PatternCycleIndex patternCycleIndex)
        {
            // Uses none of this instance's data: it passes the path, the given index's own
            // PatternName and the index to the name-keyed JSON storage helper.
            InfoStorageWithNamePerName<PatternCycleIndex>.SaveToJson(path, patternCycleIndex.PatternName, patternCycleIndex);
        }

        /// <summary>
        /// Groups Cycle values by RowIndex in line order, e.g. lines (row 3, cycle 10), (3, 11),
        /// (4, 12) give {3: [10, 11], 4: [12]}; an empty line list gives an empty dictionary.
        /// </summary>
        public Dictionary<int, List<int>> GetVectorCycleDic()
        {
            Dictionary<int, List<int>> dic = new Dictionary<int, List<int>>();
            foreach (PatternLineMsg item in PatternLineMsgs)
            {
                if (dic.ContainsKey(item.RowIndex))
                {
                    dic[item.RowIndex].Add(item.Cycle);
                }
                else
                {
                    dic.Add(item.RowIndex, new List<int> { item.Cycle });
                }
            }
            return dic;
        }

        public object Clone()
        {
            // Only the name, pins, type, cap and loop flags, lines and cycle index are carried
            // over; other members keep the new instance's initial values.
            PatternPreHandleInfo item = new PatternPreHandleInfo(this.PatternName);

            item.PatternName = this.PatternName;
            // The same PinNames list object is assigned, so edits to it show in both instances.
            item.PinNames = this.PinNames;
            item.PatternType = this.PatternType;
            item.ShouldChangeCap = this.ShouldChangeCap;
            item.HasLoop = this.HasLoop;
            // The copy gets its own collection holding the same PatternLineMsg objects: editing a
            // line affects both, while adding or removing lines does not.
            foreach (PatternLineMsg line in this.PatternLineMsgs)
            {
                item.PatternLineMsgs.Add(line);
            }
            item.PatternCycleIndex = (PatternCycleIndex)this.PatternCycleIndex.Clone();
            return item;
        }
    }
}
