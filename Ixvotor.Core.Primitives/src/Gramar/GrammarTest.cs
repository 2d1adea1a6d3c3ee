using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern;

namespace Ixvotor.Core.Gramar
{
    /// <summary>
    /// Reads a pattern source file (.atp) into its vector lines, cycle by cycle.
    /// <para>Format, line by line (RowIndex is the line number, from 1):</para>
    /// <list type="bullet">
    /// <item><c>vector ($tset, A, B, C)</c>: the pins, in the order of the vector data.</item>
    /// <item><c>[opcode] &gt; TS data;</c>: a vector line. The opcode is one of REPEAT n, MATCH n,
    /// FREQ n (each runs the line n cycles; REPEAT n may be followed by CAPx or SENDx), CAPx, SEND1..SEND32
    /// or HALT (the end of the pattern). The data is one character per pin out of 0 1 L H X M, packed
    /// ("01LH") or separated by spaces. Anything after the ';' is ignored.</item>
    /// <item><c>name:</c>: a label naming the next vector line (or the vector line after it on the same
    /// line). Every label can start and end a run: for each pair of labels, start before end, the lines
    /// from one to the other form the child pattern "{pattern}_Child_{start}_{end}".</item>
    /// <item><c>name: LOOP n</c> ... <c>end_name</c>: the lines between run n times in a row; loops
    /// nest.</item>
    /// <item><c>//</c> comments, braces, blank lines and a bare <c>loop</c> line are not vectors.</item>
    /// </list>
    /// <para>A vector line that runs r cycles ends at Cycle (the first vector cycle is 0). A SEND line
    /// that runs r &gt; 1 cycles gives one line message per cycle; other lines give one message with
    /// Repeat r. Each line message of a vector that runs cycles is also a cycle index entry (its last
    /// cycle, its line, its repeat); a line inside a loop has one entry per pass.</para>
    /// </summary>
    public static class GrammarTest
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static readonly PatternFileCheckDomain LineReader = new PatternFileCheckDomain(null);

        private static readonly Regex LabelRegex = new Regex(@"^\s*([A-Za-z_]\w*)\s*:(.*)$");
        private static readonly Regex LoopStartRegex = new Regex(@"^LOOP\s+(\S+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex LoopEndRegex = new Regex(@"^\s*end_(\w+)\s*$");

        #region Public Methods

        /// <summary>
        /// Item1: the lines of the file. Item2: true when the file has labels or loops, which only
        /// <see cref="Run"/> reads; the lines of a file without them can be read line by line.
        /// </summary>
        public static (List<string>, bool) GetRowSet(string path)
        {
            var rows = File.ReadAllLines(path).ToList();
            bool hasGrammar = rows.Any(row => !row.TrimStart().StartsWith("//") && (LabelRegex.IsMatch(row) || LoopEndRegex.IsMatch(row)));
            return (rows, hasGrammar);
        }

        /// <summary>
        /// Reads the pattern from reader; the cycle index entries are added to index, which also
        /// becomes the result's PatternCycleIndex.
        /// </summary>
        public static PatternPreHandleInfo Run(string patternName, StreamReader reader, PatternCycleIndex index)
        {
            var pre = new PatternPreHandleInfo(patternName);
            pre.PatternCycleIndex = index;
            new Reader(patternName, pre).Read(reader);
            return pre;
        }

        /// <summary>
        /// Reads the pattern file at path through a buffer of bufferSize characters.
        /// </summary>
        public static PatternPreHandleInfo RunSimple(string patternName, string path, int bufferSize)
        {
            using (var reader = new StreamReader(path, Encoding.UTF8, true, bufferSize))
            {
                var pre = new PatternPreHandleInfo(patternName);
                new Reader(patternName, pre).Read(reader);
                return pre;
            }
        }

        #endregion

        #region Reader

        /// <summary>
        /// A vector line, or a loop with the lines it runs.
        /// </summary>
        private class Node
        {
            public PatternLineMsg Line;
            public List<string> Labels = new List<string>();
            public string LoopLabel;
            public int LoopCount;
            public List<Node> Body = new List<Node>();
        }

        /// <summary>
        /// Reads one file: first the lines into nodes, then the nodes into line messages, cycle by
        /// cycle.
        /// </summary>
        private class Reader
        {
            private readonly string _patternName;
            private readonly PatternPreHandleInfo _pre;
            private readonly Dictionary<string, (int first, int last)> _labelLines = new Dictionary<string, (int first, int last)>();
            private int _cycle = -1;

            public Reader(string patternName, PatternPreHandleInfo pre)
            {
                _patternName = patternName;
                _pre = pre;
            }

            public void Read(TextReader reader)
            {
                var root = ReadNodes(reader);
                Emit(root);
                AddChilds();
            }

            private List<Node> ReadNodes(TextReader reader)
            {
                var root = new List<Node>();
                var open = new Stack<Node>();
                var pendingLabels = new List<string>();
                bool hasHalt = false;
                string row;
                int rowIndex = 0;
                while (!hasHalt && (row = reader.ReadLine()) != null)
                {
                    rowIndex++;
                    var body = open.Count == 0 ? root : open.Peek().Body;
                    var text = row.Trim();
                    if (text.Length == 0 || text.StartsWith("//"))
                    {
                        continue;
                    }
                    if (_pre.PinNames.Count == 0 && text.Contains("vector") && text.Contains("$tset"))
                    {
                        _pre.PinNames = text.Replace(")", "").Split(',').Skip(1).Select(x => x.Trim()).ToList();
                        continue;
                    }
                    if (string.Equals(text, "loop", StringComparison.OrdinalIgnoreCase))
                    {
                        _pre.HasLoop = true;
                        continue;
                    }
                    var loopEnd = LoopEndRegex.Match(text);
                    if (loopEnd.Success)
                    {
                        if (open.Count == 0 || open.Peek().LoopLabel != loopEnd.Groups[1].Value)
                        {
                            throw Error("_10028", text, rowIndex);
                        }
                        open.Pop();
                        continue;
                    }
                    var label = LabelRegex.Match(text);
                    if (label.Success)
                    {
                        text = label.Groups[2].Value.Trim();
                        var loopStart = LoopStartRegex.Match(text);
                        if (loopStart.Success)
                        {
                            if (!int.TryParse(loopStart.Groups[1].Value, out int count) || count < 0)
                            {
                                throw Error("_10107", row, rowIndex);
                            }
                            var loop = new Node { LoopLabel = label.Groups[1].Value, LoopCount = count };
                            body.Add(loop);
                            open.Push(loop);
                            _pre.HasLoop = true;
                            continue;
                        }
                        AddLabel(label.Groups[1].Value, pendingLabels);
                    }
                    if (text.Contains(">"))
                    {
                        var line = ReadVector(text, rowIndex);
                        body.Add(new Node { Line = line, Labels = pendingLabels });
                        pendingLabels = new List<string>();
                        hasHalt = line.PatternKeyWord == OpCode.HALT;
                    }
                }
                if (open.Count != 0)
                {
                    throw Error("_10028", "end_" + open.Peek().LoopLabel, rowIndex);
                }
                // A pattern ends with its HALT line, as the line-based reader requires.
                if (!hasHalt)
                {
                    var ex = new IxvotorException(Level.Error, Module.Strategy, "_10132", null, _patternName);
                    logger.Error(ex);
                    throw ex;
                }
                return root;
            }

            private void AddLabel(string label, List<string> pendingLabels)
            {
                if (!_pre.NormalLabel.Contains(label))
                {
                    _pre.StartLabel.Add(label);
                    _pre.NormalLabel.Add(label);
                    pendingLabels.Add(label);
                }
            }

            /// <summary>
            /// One vector line, read by the line-based reader (PatternFileCheckDomain); its cycle is
            /// set when the nodes are run.
            /// </summary>
            private PatternLineMsg ReadVector(string row, int rowIndex)
            {
                var line = new PatternLineMsg { RowIndex = rowIndex };
                int cycle = -1;
                LineReader.CheckVectorData(line, _patternName, row, _pre.PinNames, rowIndex, !row.StartsWith(">"), ref cycle);
                if (line.PatternKeyWord == OpCode.CAP)
                {
                    _pre.ShouldChangeCap = true;
                }
                return line;
            }

            /// <summary>
            /// Turns the nodes into line messages, running each loop body its count of times.
            /// </summary>
            private void Emit(List<Node> nodes)
            {
                foreach (var node in nodes)
                {
                    if (node.Line == null)
                    {
                        for (int i = 0; i < node.LoopCount; i++)
                        {
                            Emit(node.Body);
                        }
                        continue;
                    }
                    int first = _pre.PatternLineMsgs.Count;
                    EmitLine(node.Line);
                    foreach (var label in node.Labels.Where(t => !_labelLines.ContainsKey(t)))
                    {
                        _labelLines.Add(label, (first, _pre.PatternLineMsgs.Count - 1));
                    }
                }
            }

            private void EmitLine(PatternLineMsg template)
            {
                var line = (PatternLineMsg)template.Clone();
                if (line.PatternKeyWord == OpCode.HALT)
                {
                    line.Cycle = _cycle;
                    line.ClientCycle = _cycle;
                    _pre.PatternLineMsgs.Add(line);
                    return;
                }
                int repeat = line.Repeat;
                if (repeat > 1 && line.PatternKeyWord.ToString().StartsWith("SEND"))
                {
                    for (int i = 0; i < repeat; i++)
                    {
                        var one = (PatternLineMsg)line.Clone();
                        one.Repeat = 1;
                        Add(one, 1);
                    }
                    return;
                }
                Add(line, repeat);
            }

            private void Add(PatternLineMsg line, int repeat)
            {
                _cycle += repeat;
                line.Cycle = _cycle;
                line.ClientCycle = _cycle;
                _pre.PatternLineMsgs.Add(line);
                if (repeat > 0)
                {
                    _pre.PatternCycleIndex.CycleTumple.Add(new CycleInfo(line.Cycle, line.RowIndex, repeat));
                }
            }

            /// <summary>
            /// One child pattern for each pair of labels, start before end: the line messages from
            /// the start label's line to the end label's line, cycles counted again from 0.
            /// </summary>
            private void AddChilds()
            {
                var labels = _labelLines.OrderBy(t => t.Value.first).ToList();
                for (int s = 0; s < labels.Count; s++)
                {
                    for (int e = s + 1; e < labels.Count; e++)
                    {
                        var child = new PatternPreHandleInfo($"{_patternName}_Child_{labels[s].Key}_{labels[e].Key}");
                        child.IsChild = true;
                        child.PinNames = _pre.PinNames;
                        child.HasLoop = _pre.HasLoop;
                        child.ShouldChangeCap = _pre.ShouldChangeCap;
                        int firstIndex = labels[s].Value.first;
                        int firstCycle = _pre.PatternLineMsgs[firstIndex].Cycle - _pre.PatternLineMsgs[firstIndex].Repeat + 1;
                        for (int i = firstIndex; i <= labels[e].Value.last; i++)
                        {
                            var line = (PatternLineMsg)_pre.PatternLineMsgs[i].Clone();
                            line.Cycle -= firstCycle;
                            line.ClientCycle = line.Cycle;
                            child.PatternLineMsgs.Add(line);
                            if (line.Repeat > 0 && line.PatternKeyWord != OpCode.HALT)
                            {
                                child.PatternCycleIndex.CycleTumple.Add(new CycleInfo(line.Cycle, line.RowIndex, line.Repeat));
                            }
                        }
                        _pre.Childs.Add(child);
                    }
                }
            }

            private IxvotorException Error(string key, string row, int rowIndex)
            {
                var ex = new IxvotorException(Level.Error, Module.Strategy, key, null, row, _patternName, rowIndex);
                logger.Error(ex);
                return ex;
            }
        }

        #endregion
    }
}
