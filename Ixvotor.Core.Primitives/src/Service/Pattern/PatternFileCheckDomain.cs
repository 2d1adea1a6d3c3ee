/*
 * Turns a pattern file into a PatternPreHandleInfo of parsed vector lines and builds a
 * PatternCycleIndex of cycle positions for it. GetOrignList asks GrammarTest.GetRowSet which route
 * to take: the grammar route (AntlrHandle) or the line route (RegexHandler). The line route reads
 * pin names from the `vector($tset, ...)` header and sends every row to HandleNormalMsg, which
 * calls CheckVectorData to read the opcode, count and pin values and to advance the running cycle.
 * The cycle, row counter and gap counter are passed by ref through these calls, and reading stops
 * at the first HALT row. Each finished index is stored through the flow context when one is
 * present.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using Ixvotor.Core.Model.Pattern;
using global::Ixvotor.Core.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.MemoryMappedFiles;
using Ixvotor.Core.Gramar;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Loop label state lives in the LoopDefinition field, so one instance carries it from call to
    /// call, and each RegexHandler call clears it.
    /// </summary>
    public class PatternFileCheckDomain
    {
        /// <summary>
        /// Can be null; every use goes through `?.`, so when it is null the cycle index is built
        /// but not stored anywhere.
        /// </summary>
        private IFlowContext flowContext;
        private readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loop label names mapped to integers. IsInLoop tests whether it is empty, and
        /// MatchEndLoopDefition looks up `end_&lt;label&gt;` against its keys.
        /// </summary>
        private Dictionary<string, int> LoopDefinition = new Dictionary<string, int>();

        public enum LoopDes
        {
            IsFlag = 0,
            IsLabel = 1
        }

        /// <summary>
        /// Allowed pin values. The whole-vector test in CheckVectorData compares characters
        /// case-sensitively against this list, while single-value tokens are uppercased first, so
        /// "h" passes alone but a whole vector like "01lh" does not.
        /// </summary>
        private string[] VectorItem = new string[] { "0", "1", "L", "H", "X", "M" };

        public PatternFileCheckDomain(IFlowContext context)
        {
            flowContext = context;
        }
       

        /// <summary>
        /// Takes the grammar route when GetRowSet reports it, and the line route otherwise. It then
        /// visits each child entry of the result, marks it dynamic if the pattern is dynamic, and
        /// stores each child's own cycle index in addition to the index the handler already stored.
        /// </summary>
        public PatternPreHandleInfo GetOrignList(PatternInfo patternInfo, bool surrportedLoop = true)
        {
            PatternPreHandleInfo pre;
            // Item2 selects the grammar route. Item1 is the row list handed to RegexHandler; if it
            // is null, RegexHandler reads the file itself.
            var entry = GrammarTest.GetRowSet(patternInfo.Path);
            if (entry.Item2)
            {
                pre = AntlrHandle(patternInfo, surrportedLoop);
                // The grammar route always reports a loop. The line route leaves HasLoop as
                // RegexHandler returned it.
                pre.HasLoop = true;
            }
            else
            {
                pre = RegexHandler(patternInfo, surrportedLoop, entry.Item1);
            }
           
            foreach (var temp in pre.Childs)
            {
                if (patternInfo.IsDynamic)
                {
                    temp.PatternType = PatternType.Dynamic;
                }
                temp.PatternCycleIndex.MaxLine = temp.PatternCycleIndex.CycleTumple.Max(x => x.Line);
                flowContext?.PatternContext.PatternStorageService.UpdatePatternCycleIndex(temp.PatternCycleIndex);
            }

            return pre;
        }


        /// <summary>
        /// Parses the file with GrammarTest.Run, reading either from the StreamReader or, when
        /// mappedFile is true, through a read-only memory-mapped view. The surrportedLoop argument
        /// is not read here. MaxLine is the highest RowIndex among the parsed lines, and the index
        /// is stored before the pattern type is set on the result.
        /// </summary>
        public PatternPreHandleInfo AntlrHandle(PatternInfo patternInfo, bool surrportedLoop, bool mappedFile = false)
        {
            using (var streamReader = new global::System.IO.StreamReader(patternInfo.Path))
            {
                if (!mappedFile)
                {
                    var index = new PatternCycleIndex(patternInfo.PatternName);
                    var pre = GrammarTest.Run(patternInfo.PatternName, streamReader, index);
                    index.MaxLine = pre.PatternLineMsgs.Max(x => x.RowIndex);
                    flowContext?.PatternContext.PatternStorageService.UpdatePatternCycleIndex(index);
                    pre.PatternType = patternInfo.IsDynamic ? PatternType.Dynamic : PatternType.Normal;
                    return pre;
                }
                else
                {
                    // The StreamReader above has already opened the file, so it exists here. A
                    // capacity of 0 sizes the mapping to the file, and the view spans offset 0
                    // through the reader's BaseStream.Length.
                    using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(patternInfo.Path, FileMode.OpenOrCreate, null, 0, MemoryMappedFileAccess.Read))
                    {
                        using (MemoryMappedViewStream view = mmf.CreateViewStream(0, streamReader.BaseStream.Length, MemoryMappedFileAccess.Read))
                        {
                            StreamReader reader = new StreamReader(view);
                            var index = new PatternCycleIndex(patternInfo.PatternName);
                            var pre = GrammarTest.Run(patternInfo.PatternName, reader, index);
                            // In the mapped branch, adds one CycleInfo (cycle, row, repeat) for
                            // every parsed line. This happens after Run has been given the index.
                            foreach (var item in pre.PatternLineMsgs)
                            {
                                index.CycleTumple.Add(new CycleInfo(item.Cycle, item.RowIndex, item.Repeat));
                            }
                            index.MaxLine = pre.PatternLineMsgs.Max(x => x.RowIndex);
                            flowContext?.PatternContext.PatternStorageService.UpdatePatternCycleIndex(index);
                            pre.PatternType = patternInfo.IsDynamic ? PatternType.Dynamic : PatternType.Normal;
                            return pre;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same result as the mapped branch of AntlrHandle, but GrammarTest.RunSimple opens the
        /// file by path itself. The index gets one CycleInfo per parsed line before MaxLine is
        /// taken from the highest RowIndex.
        /// </summary>
        public PatternPreHandleInfo AntlrHandleSimple(PatternInfo patternInfo, bool surrportedLoop)
        {
            var index = new PatternCycleIndex(patternInfo.PatternName);
            var pre = GrammarTest.RunSimple(patternInfo.PatternName, patternInfo.Path, 10000);
            foreach (var item in pre.PatternLineMsgs)
            {
                index.CycleTumple.Add(new CycleInfo(item.Cycle, item.RowIndex, item.Repeat));
            }
            index.MaxLine = pre.PatternLineMsgs.Max(x => x.RowIndex);
            flowContext?.PatternContext.PatternStorageService.UpdatePatternCycleIndex(index);
            pre.PatternType = patternInfo.IsDynamic ? PatternType.Dynamic : PatternType.Normal;
            return pre;
        }


        /// <summary>
        /// Reads rows from rowSet when given, otherwise straight from the file; both loops handle
        /// rows the same way and stop after the first HALT row. A file without HALT throws _10132
        /// after logging. MaxLine becomes the count of rows handled through the HALT row, leaving
        /// out rows that are exactly "loop".
        /// </summary>
        public PatternPreHandleInfo RegexHandler(PatternInfo patternInfo, bool surrportedLoop, List<string> rowSet = null)
        {
            surrportedLoop = false;
            // Clears labels left over from a previous file handled by this instance.
            LoopDefinition.Clear();
            // Starts at -1 so that the first vector row lands on cycle 0 (-1 + 1). A first row
            // with repeat 5 lands on cycle 4.
            int cycle = -1;
            var index = new PatternCycleIndex(patternInfo.PatternName);
            var pre = new PatternPreHandleInfo(patternInfo.PatternName);
            // One-based row counter, incremented by HandleNormalMsg before the row is used.
            int rowIndex = 0;
            bool hasHalt = false;
            bool hasloop = false;
            if (rowSet != null)
            {
                string row;
                bool isFirstSignalRow = true;
                // Counts consecutive non-vector rows since the last vector row; each vector row
                // resets it to 0.
                int space = 0;
                var allPinNames = new List<string>();
                for (int i = 0; i < rowSet.Count; i++)
                {
                    row = rowSet[i];
                    // Written on every row but only from IsDynamic, so the value is the same as
                    // setting it once. With no rows it stays unset, though the missing HALT then
                    // throws anyway.
                    if (patternInfo.IsDynamic)
                    {
                        pre.PatternType = PatternType.Dynamic;
                    }
                    else
                    {
                        pre.PatternType = PatternType.Normal;
                    }
                    // Only the first row containing both "vector" and "$tset" is taken as the
                    // header. Removing ")" and splitting on commas turns "vector($tset, A, B)"
                    // into ["vector($tset", " A", " B"], and dropping the first item leaves the
                    // pins. PinNames gets the trimmed names, while the untrimmed list goes on to
                    // the duplicate and count checks.
                    if (isFirstSignalRow && row.Contains("vector") && row.Contains("$tset"))
                    {
                        CheckPinNames(patternInfo.Name, row);
                        allPinNames = row.ToString().Replace(")", "").Split(',').ToList();
                        allPinNames.RemoveAt(0);
                        pre.PinNames = allPinNames.Select(x => x.Trim()).ToList();
                        isFirstSignalRow = false;
                    }
                    // The header row also passes through here; having no '>', it is counted as a
                    // non-vector row.
                    HandleNormalMsg(patternInfo, ref cycle, index, pre, ref rowIndex, ref hasHalt, row, ref space, allPinNames, ref hasloop);
                    // Rows after HALT are never read.
                    if (hasHalt) break;
                }
            }
            else
            {
                // Same per-row handling as the rowSet loop above, but reading lines from the file
                // until HALT or end of file.
                using (var sr = new StreamReader(patternInfo.Path))
                {
                    string row;
                    bool isFirstSignalRow = true;
                    int space = 0;
                    var allPinNames = new List<string>();
                    while ((row = sr.ReadLine()) != null)
                    {
                        if (patternInfo.IsDynamic)
                        {
                            pre.PatternType = PatternType.Dynamic;
                        }
                        else
                        {
                            pre.PatternType = PatternType.Normal;
                        }
                        if (isFirstSignalRow && row.Contains("vector") && row.Contains("$tset"))
                        {
                            CheckPinNames(patternInfo.Name, row);
                            allPinNames = row.ToString().Replace(")", "").Split(',').ToList();
                            allPinNames.RemoveAt(0);
                            pre.PinNames = allPinNames.Select(x => x.Trim()).ToList();
                            isFirstSignalRow = false;
                        }
                        HandleNormalMsg(patternInfo, ref cycle, index, pre, ref rowIndex, ref hasHalt, row, ref space, allPinNames, ref hasloop);
                        if (hasHalt) break;
                    }
                }
            }
            if (!hasHalt)
            {
                var ex = new IxvotorException(Level.Error, Module.Strategy, "_10132", null, patternInfo.PatternName);
                logger.Error(ex);
                throw ex;
            }
            // For example, 40 handled rows ending on the HALT row give MaxLine 40.
            index.MaxLine = rowIndex;
            flowContext?.PatternContext.PatternStorageService.UpdatePatternCycleIndex(index);
            return pre;
        }
        /// <summary>
        /// Sorts one row into three kinds. A row exactly "loop" (any case, no spaces) only sets
        /// hasloop and is not counted. A row with '&gt;' that does not start with "//" is a vector
        /// row. Any other row is a gap. Vector rows are parsed, added to the result and may add
        /// CycleInfo entries; gap rows record where the last cycle ended. After hasHalt is set,
        /// every later call does nothing.
        /// </summary>
        private void HandleNormalMsg(PatternInfo patternInfo, ref int cycle, PatternCycleIndex patternCycleIndex, PatternPreHandleInfo patternPreHandleInfo, ref int rowIndex, ref bool hasHalt, string row, ref int space, List<string> allSignalNames, ref bool hasloop)
        {
            if (hasHalt)
            {
                return;
            }
            if (string.Equals(row, "loop", StringComparison.OrdinalIgnoreCase))
            {
                hasloop = true;
                return;
            }
            rowIndex += 1;

            // Comment rows starting with "//" count as gaps even when they contain '>'.
            if (row.Contains(">") && !row.TrimStart().StartsWith("//"))
            {
                PatternLineMsg patternLineMsg = new PatternLineMsg();
                patternLineMsg.RowIndex = rowIndex;
                // A '>' as the first non-blank character means no opcode precedes it; otherwise
                // the first token is the opcode.
                if (row.TrimStart().IndexOf('>') == 0)
                {
                    CheckVectorData(patternLineMsg, patternInfo.Name, row, allSignalNames, rowIndex,false,ref cycle);
                }
                else
                {
                    CheckVectorData(patternLineMsg, patternInfo.Name, row, allSignalNames, rowIndex, true, ref cycle);
                }
                // Any line whose repeat is not 1 is recorded at the running cycle, which is the
                // cycle of its last repetition: REPEAT 4 right after cycle -1 records cycle 3.
                if (patternLineMsg.Repeat != 1)
                {
                    patternCycleIndex.CycleTumple.Add(new CycleInfo(cycle, rowIndex, patternLineMsg.Repeat));

                }
                bool expanded = false;
                if (patternLineMsg.Repeat > 1)
                {
                    // Only a "REPEAT n SENDk" row reaches here with a SEND keyword and repeat
                    // above 1, because CheckVectorData replaces REPEAT with the SEND opcode.
                    if (patternLineMsg.PatternKeyWord.ToString().StartsWith("SEND"))
                    {
                        // When gap rows came before this one and the row holds no word starting
                        // with HALT, an extra entry is recorded at the line's last cycle.
                        if (space != 0)
                        {
                            if (!ExactMatch(row, OpCode.HALT.ToString()))
                            {
                                patternCycleIndex.CycleTumple.Add(new CycleInfo(patternLineMsg.Cycle, rowIndex, patternLineMsg.Repeat));
                            }
                        }

                        int newRepeat = patternLineMsg.Repeat;
                        // Moves back to the first repeated cycle. For example, running cycle 9
                        // with "REPEAT 3" puts the line at 12, so the copies start at 10.
                        patternLineMsg.Cycle = patternLineMsg.Cycle - newRepeat + 1;
                        patternLineMsg.ClientCycle = patternLineMsg.Cycle;
                        patternLineMsg.Repeat = 1;
                        for (int x = 0; x < newRepeat; x++)
                        {
                            // Repeat is already 1 before cloning, so the copies become cycles 10,
                            // 11 and 12, each with repeat 1.
                            var newPatternLineMsg = (PatternLineMsg)patternLineMsg.Clone();
                            newPatternLineMsg.Cycle = newPatternLineMsg.Cycle + x;
                            newPatternLineMsg.ClientCycle = newPatternLineMsg.Cycle;
                            patternPreHandleInfo.PatternLineMsgs.Add(newPatternLineMsg);
                        }
                        expanded = true;
                    }
                }
                // Lines that were not expanded are added once. If gap rows came before this one,
                // an entry is recorded at the current cycle, again unless the row holds a HALT
                // word.
                if (!expanded)
                {
                    patternPreHandleInfo.PatternLineMsgs.Add(patternLineMsg);
                    if (space != 0)
                    {
                        if (!ExactMatch(row, OpCode.HALT.ToString()))
                        {
                            patternCycleIndex.CycleTumple.Add(new CycleInfo(cycle, rowIndex, patternLineMsg.Repeat));
                        }
                    }
                }
                // Only a line whose keyword is CAP itself sets this; a REPEAT line carrying a CAP
                // token keeps REPEAT as its keyword.
                if (patternLineMsg.PatternKeyWord == OpCode.CAP)
                {
                    patternPreHandleInfo.ShouldChangeCap = true;
                }
                if (patternLineMsg.PatternKeyWord == OpCode.HALT)
                {
                    hasHalt = true;
                }

                // Resets the gap count so the next gap row is seen as the first after this vector.
                space = 0;
                return;
            }
            else
            {
                // Ref parameters cannot be captured by a lambda, so the cycle is copied into a
                // local. The first gap after a vector (space 0, cycle already past -1) records the
                // cycle at the previous row, unless that cycle is already indexed. For example, a
                // vector on row 5 at cycle 7 followed by a comment on row 6 gives CycleInfo(7, 5,
                // 1).
                int cycleValue = cycle;
                if (space == 0 && cycle != -1 && !patternCycleIndex.CycleTumple.Any(x => x.Cycle == cycleValue))
                {
                    patternCycleIndex.CycleTumple.Add(new CycleInfo(cycle, rowIndex-1 , 1));

                }
            }
            space += 1;

        }
        /// <summary>
        /// Returns false when both the stack and LoopDefinition are empty, or when level - 1 equals
        /// the stack depth, and true otherwise. For example, level 1 with an empty stack is false,
        /// and level 3 with one item on the stack is true.
        /// </summary>
        private bool IsInLoop(Stack<string> loopStack, int level)
        {
            if (loopStack.Count == 0 && LoopDefinition.Count <= 0)
                return false;
            if (level - 1 == loopStack.Count)
            {
                return false;
            }
            return true;


        }

        /// <summary>
        /// Builds a multi-line message with one "miss match" line per label still on the stack.
        /// Stack enumeration yields the most recently pushed label first.
        /// </summary>
        private string GetLoopUnhandledInfo(Stack<string> loopStack)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Loop Handle Error:");
            foreach (var item in loopStack)
            {
                sb.AppendLine($"Label {item} miss match");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps "end_X" back to X when X is a LoopDefinition key, and returns an empty string
        /// otherwise. With key "L1", "end_L1" gives "L1" and "end_L2" gives "".
        /// </summary>
        private string MatchEndLoopDefition(string str)
        {
            if (LoopDefinition.Select(x => $"end_{x.Key}").Any(x => x == str))
            {
                return LoopDefinition.Select(x => (x.Key, $"end_{x.Key}")).First(x => x.Item2 == str).Key;
            }
            else
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Case-insensitive, anywhere in the input, with a word boundary only before the match.
        /// "HALTED" therefore matches "HALT", but "XHALT" does not.
        /// </summary>
        public bool ExactMatch(string input, string match)
        {
            return Regex.IsMatch(input, string.Format(@"\b{0}", Regex.Escape(match)), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The pattern is used as a regular expression as given, without escaping.
        /// </summary>
        public string RegexReplace(string input, string pattern, string replacement)
        {
            return Regex.Replace(input, pattern, replacement);
        }

        /// <summary>
        /// Checks the header after removing spaces (tabs are kept). It must start with
        /// "vector($tset" (_10018), contain ")" somewhere (_10019) and contain a comma (_10021).
        /// Each failure is logged and then thrown.
        /// </summary>
        private void CheckPinNames(string patternFileName, string source)
        {
            var row = source.Replace(" ", "");
            if (!row.StartsWith("vector($tset"))
            {
                var ex = new IxvotorException(Level.Error, Module.Strategy, "_10018", null, patternFileName);
                logger.Error(ex);
                throw ex;
            }
            if (!row.EndsWith(")") && !row.Contains(")"))
            {
                var ex = new IxvotorException(Level.Error, Module.Strategy, "_10019", null, patternFileName);
                logger.Error(ex);
                throw ex;
            }
            if (row.Contains(","))
            {
                if (row.Split(',').Length <= 1)
                {
                    var ex = new IxvotorException(Level.Error, Module.Strategy, "_10020", null, patternFileName);
                    logger.Error(ex);
                    throw ex;
                }
            }
            else
            {
                var ex = new IxvotorException(Level.Error, Module.Strategy, "_10021", null, patternFileName);
                logger.Error(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Splits the row into tokens and fills the line's keyword, count, pin values, repeat and
        /// cycle. PinNameLength is the pin list; only its count and duplicates are checked.
        /// hasKeyWord says whether an opcode comes before '&gt;'. One token after the opcode and
        /// its arguments (or the first token when there is no opcode) is skipped without checks
        /// before pin values are read. On success the running cycle moves ahead by the repeat
        /// count; HALT returns without changing it.
        /// </summary>
        internal void CheckVectorData(PatternLineMsg patternLineMsg, string patternFileName, string row, List<string> PinNameLength, int ErrorLine, bool hasKeyWord,ref int cycle)
        {
            int repeat = 1;
            // Runs on every vector row. Duplicates are judged on the untrimmed header names, so "
            // A" and "A" count as different.
            if (PinNameLength.Count() != PinNameLength.Distinct().Count())
            {
                var ar = new ArgumentException("PinName duplicated，PatternFile:" + patternFileName);
                logger.Error(ar);
                throw ar;
            }
            if (!row.Trim().Contains(";"))
            {
                var ex = new IxvotorException(Level.Error, Module.Strategy, "_10022", null);
                logger.Error(ex);
                throw ex;
            }
            // Only text before the first ';' is used, split on '>', spaces and tabs. For example,
            // "REPEAT 4 > ts 01LH;" gives ["REPEAT", "4", "ts", "01LH"].
            string[] res = row.Split(';')[0].Split(new string[] { ">", " ", "\t", ";" }, StringSplitOptions.RemoveEmptyEntries);

            int index = 0;
            if (hasKeyWord)
            {
                string upper = res[0].ToUpper();

                string[] keyArray = new string[] { OpCode.CAP.ToString(), OpCode.MATCH.ToString(), OpCode.HALT.ToString(), OpCode.FREQ.ToString(), OpCode.REPEAT.ToString(), OpCode.SEND1.ToString(), OpCode.SEND2.ToString(), OpCode.SEND3.ToString(), OpCode.SEND4.ToString(), OpCode.SEND5.ToString(), OpCode.SEND6.ToString(), OpCode.SEND7.ToString(), OpCode.SEND8.ToString(), OpCode.SEND9.ToString(), OpCode.SEND10.ToString(), OpCode.SEND11.ToString(), OpCode.SEND12.ToString(), OpCode.SEND13.ToString(), OpCode.SEND14.ToString(), OpCode.SEND15.ToString(), OpCode.SEND16.ToString(), OpCode.SEND17.ToString(), OpCode.SEND18.ToString(), OpCode.SEND19.ToString(), OpCode.SEND20.ToString(), OpCode.SEND21.ToString(), OpCode.SEND22.ToString(), OpCode.SEND23.ToString(), OpCode.SEND24.ToString(), OpCode.SEND25.ToString(), OpCode.SEND26.ToString(), OpCode.SEND27.ToString(), OpCode.SEND28.ToString(), OpCode.SEND29.ToString(), OpCode.SEND30.ToString(), OpCode.SEND31.ToString(), OpCode.SEND32.ToString() };

                // Accepts CAP, MATCH, HALT, FREQ, REPEAT and SEND1 to SEND32, plus any token
                // starting with CAP such as "CAP2". Anything else throws _10028 with the tokens,
                // file name and row.
                if (!keyArray.Contains(upper) && !upper.StartsWith("CAP"))
                {
                    var ex = new IxvotorException(Level.Error, Module.Strategy, "_10028", null, string.Join(" ", res), patternFileName, patternLineMsg.RowIndex);
                    logger.Error(ex);
                    throw ex;
                }

                // These three opcodes take an integer in the next token, and each uses it as the
                // repeat count. "MATCH 5" therefore advances the cycle by 5, and a count of 0
                // leaves the cycle unchanged while repeat 0 still gets its own CycleInfo.
                if (string.Equals(res[0], OpCode.REPEAT.ToString(), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(res[0], OpCode.MATCH.ToString(), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(res[0], OpCode.FREQ.ToString(), StringComparison.OrdinalIgnoreCase)
                    )
                {
                    var v = res[1];

                    if (!string.Equals(res[0], OpCode.CAP.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // A non-numeric count throws _10023 with the file, row and opcode.
                            patternLineMsg.KeyWordValue = int.Parse(v);
                        }
                        catch (Exception)
                        {
                            var ex = new IxvotorException(Level.Error, Module.Strategy, "_10023", null, patternFileName, ErrorLine, upper);
                            logger.Error(ex);
                            throw ex;
                        }
                    }
                    if (string.Equals(upper, "REPEAT", StringComparison.OrdinalIgnoreCase))
                    {
                        patternLineMsg.PatternKeyWord = OpCode.REPEAT;
                        repeat = patternLineMsg.KeyWordValue;
                    }
                    if (string.Equals(upper, "MATCH", StringComparison.OrdinalIgnoreCase))
                    {
                        patternLineMsg.PatternKeyWord = OpCode.MATCH;
                        repeat = patternLineMsg.KeyWordValue;
                    }
                    if (string.Equals(upper, "FREQ", StringComparison.OrdinalIgnoreCase))
                    {
                        patternLineMsg.PatternKeyWord = OpCode.FREQ;
                        repeat = patternLineMsg.KeyWordValue;
                    }
                    try
                    {
                        if (patternLineMsg.PatternKeyWord != OpCode.CAP)
                        {
                            // A count that parses but is negative, such as "REPEAT -2", throws
                            // _10107.
                            if (int.Parse(v) < 0)
                            {
                                throw new ArgumentException();
                            }
                        }
                    }
                    catch
                    {
                        var ex = new IxvotorException(Level.Error, Module.Strategy, "_10107", null, patternFileName, ErrorLine, upper);
                        logger.Error(ex);
                        throw ex;
                    }
                    // With a CAP or SEND token after the count, the vector data starts one token
                    // later (index 4) than with a bare count (index 3).
                    if (patternLineMsg.PatternKeyWord == OpCode.REPEAT
                       && res.Any(x => x.StartsWith("CAP", StringComparison.OrdinalIgnoreCase)))
                    {
                        patternLineMsg.CapValue = res.First(x => x.StartsWith("CAP", StringComparison.OrdinalIgnoreCase));
                        index = 4;
                    }
                    else if (patternLineMsg.PatternKeyWord == OpCode.REPEAT
                        && res.Any(x => x.StartsWith("SEND", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Assumes the SEND token sits right after the count. Replacing REPEAT with
                        // the SEND opcode is what lets HandleNormalMsg expand the line into single
                        // cycles.
                        GetSendOpcode(patternLineMsg, res[2].ToUpper());

                        index = 4;
                    }
                    else
                    {
                        index = 3;
                    }

                }
                else if (string.Equals(res[0], OpCode.HALT.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // Returns before any pin data is read, so Msg, Repeat and Cycle are not set by
                    // this method for HALT.
                    patternLineMsg.PatternKeyWord = OpCode.HALT;
                    return;
                }
                else if (upper.StartsWith(OpCode.CAP.ToString()))
                {
                    patternLineMsg.PatternKeyWord = OpCode.CAP;
                    index = 2;
                    // Keeps the token as written, for example "Cap2", while the keyword becomes
                    // CAP.
                    patternLineMsg.CapValue = res[0];

                }
                else if (res[0].StartsWith("SEND", StringComparison.OrdinalIgnoreCase))
                {


                    // A bare SEND line keeps repeat 1, so HandleNormalMsg adds it once without
                    // expansion.
                    GetSendOpcode(patternLineMsg, res[0].ToUpper());
                    index = 2;
                }
                else
                {
                    index = 2;
                }
            }
            else
            {
                // Without an opcode, the first token after '>' is skipped.
                index = 1;
            }


            for (var i = index; i < res.Length; i++)
            {
                // A token longer than one character whose length equals the pin count and whose
                // characters are all allowed is the whole vector. With 4 pins, "01LH" is taken
                // here, and any later tokens are ignored.
                if (res[i].Length > 1 && res[i].Length == PinNameLength.Count && res[i].All(x => VectorItem.Any(y => y == x.ToString())))
                {
                    patternLineMsg.Msg = res[i].Select(x => x).ToList();
                    cycle += repeat;
                    patternLineMsg.Repeat = repeat;
                    patternLineMsg.Cycle = cycle;
                    patternLineMsg.ClientCycle = cycle;
                    return;
                }
                // Otherwise each token must be one allowed value (any case, since it is
                // uppercased). A longer token that is not a full vector, such as "01L" with 4
                // pins, throws _10024.
                if (!VectorItem.Contains(res[i].ToUpper()))
                {
                    var ex = new IxvotorException(Level.Error, Module.Strategy, "_10024", null, patternFileName, ErrorLine);
                    logger.Error(ex);
                    throw ex;
                }
                patternLineMsg.Msg.Add(Convert.ToChar(res[i].ToUpper()));
            }

            // In the one-value-per-token form the token count must equal the pin count: with 4
            // pins, "0 1 L" throws _10025.
            if (res.Length - index != PinNameLength.Count)
            {
                var ex = new IxvotorException(Level.Error, Module.Strategy, "_10025", null, patternFileName, ErrorLine);
                logger.Error(ex);
                throw ex;
            }
            // For example, running cycle 9 with repeat 1 puts this line at cycle 10.
            cycle += repeat;
            patternLineMsg.Repeat = repeat;
            patternLineMsg.Cycle = cycle;
            patternLineMsg.ClientCycle = cycle;

        }

        /// <summary>
        /// Maps exactly "SEND1" to "SEND32" (already uppercased) to the matching opcode. The count
        /// token after REPEAT is not checked against the keyword list, so "REPEAT 4 SENDX" reaches
        /// the default case and throws _10028 with the bad key.
        /// </summary>
        private void GetSendOpcode(PatternLineMsg patternLineMsg, string key)
        {
            switch (key)
            {
                case "SEND1":
                    patternLineMsg.PatternKeyWord = OpCode.SEND1;
                    return;
                case "SEND2":
                    patternLineMsg.PatternKeyWord = OpCode.SEND2;
                    return;
                case "SEND3":
                    patternLineMsg.PatternKeyWord = OpCode.SEND3;
                    return;
                case "SEND4":
                    patternLineMsg.PatternKeyWord = OpCode.SEND4;
                    return;
                case "SEND5":
                    patternLineMsg.PatternKeyWord = OpCode.SEND5;
                    return;
                case "SEND6":
                    patternLineMsg.PatternKeyWord = OpCode.SEND6;
                    return;
                case "SEND7":
                    patternLineMsg.PatternKeyWord = OpCode.SEND7;
                    return;
                case "SEND8":
                    patternLineMsg.PatternKeyWord = OpCode.SEND8;
                    return;
                case "SEND9":
                    patternLineMsg.PatternKeyWord = OpCode.SEND9;
                    return;
                case "SEND10":
                    patternLineMsg.PatternKeyWord = OpCode.SEND10;
                    return;
                case "SEND11":
                    patternLineMsg.PatternKeyWord = OpCode.SEND11;
                    return;
                case "SEND12":
                    patternLineMsg.PatternKeyWord = OpCode.SEND12;
                    return;
                case "SEND13":
                    patternLineMsg.PatternKeyWord = OpCode.SEND13;
                    return;
                case "SEND14":
                    patternLineMsg.PatternKeyWord = OpCode.SEND14;
                    return;
                case "SEND15":
                    patternLineMsg.PatternKeyWord = OpCode.SEND15;
                    return;
                case "SEND16":
                    patternLineMsg.PatternKeyWord = OpCode.SEND16;
                    return;
                case "SEND17":
                    patternLineMsg.PatternKeyWord = OpCode.SEND17;
                    return;
                case "SEND18":
                    patternLineMsg.PatternKeyWord = OpCode.SEND18;
                    return;
                case "SEND19":
                    patternLineMsg.PatternKeyWord = OpCode.SEND19;
                    return;
                case "SEND20":
                    patternLineMsg.PatternKeyWord = OpCode.SEND20;
                    return;
                case "SEND21":
                    patternLineMsg.PatternKeyWord = OpCode.SEND21;
                    return;
                case "SEND22":
                    patternLineMsg.PatternKeyWord = OpCode.SEND22;
                    return;
                case "SEND23":
                    patternLineMsg.PatternKeyWord = OpCode.SEND23;
                    return;
                case "SEND24":
                    patternLineMsg.PatternKeyWord = OpCode.SEND24;
                    return;
                case "SEND25":
                    patternLineMsg.PatternKeyWord = OpCode.SEND25;
                    return;
                case "SEND26":
                    patternLineMsg.PatternKeyWord = OpCode.SEND26;
                    return;
                case "SEND27":
                    patternLineMsg.PatternKeyWord = OpCode.SEND27;
                    return;
                case "SEND28":
                    patternLineMsg.PatternKeyWord = OpCode.SEND28;
                    return;
                case "SEND29":
                    patternLineMsg.PatternKeyWord = OpCode.SEND29;
                    return;
                case "SEND30":
                    patternLineMsg.PatternKeyWord = OpCode.SEND30;
                    return;
                case "SEND31":
                    patternLineMsg.PatternKeyWord = OpCode.SEND31;
                    return;
                case "SEND32":
                    patternLineMsg.PatternKeyWord = OpCode.SEND32;
                    return;
                default:
                    var ex = new IxvotorException(Level.Error, Module.Strategy, "_10028", null, key, "", "");
                    logger.Error(ex);
                    throw ex;

            }





        }


    }
}
