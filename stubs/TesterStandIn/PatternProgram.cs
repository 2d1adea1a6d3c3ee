// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// One pattern in the stand-in's own format (see the top comment of TesterStandIn.cs):
    /// <code>
    /// PATTERN &lt;index&gt; &lt;name&gt;
    /// PINS &lt;channel&gt; ...
    /// V|C|T &lt;one char per pin&gt; [repeat]
    /// END
    /// </code>
    /// </summary>
    public sealed class PatternProgram
    {
        public int Index { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Slot channels, one per column of the vectors.
        /// </summary>
        public List<int> Pins { get; } = new List<int>();

        public List<Vector> Vectors { get; } = new List<Vector>();

        public int Cycles => Vectors.Sum(t => t.Repeat);

        /// <summary>
        /// One vector line: 'V' plain, 'C' captured, 'T' PPMU trigger; chars 0 1 H L X (Z and - as X).
        /// </summary>
        public sealed class Vector
        {
            public char Kind { get; set; } = 'V';

            public string Chars { get; set; }

            public int Repeat { get; set; } = 1;
        }

        /// <summary>
        /// Every PATTERN ... END block of the text. NUL and 0xFF bytes (flash padding) should be
        /// removed before; '#' starts a comment. Faults go to <paramref name="errors"/>.
        /// </summary>
        public static List<PatternProgram> Parse(string text, List<string> errors)
        {
            var programs = new List<PatternProgram>();
            PatternProgram current = null;
            int lineNo = 0;
            foreach (var rawLine in text.Split('\n'))
            {
                lineNo++;
                string line = rawLine.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                var parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                string key = parts[0].ToUpperInvariant();
                try
                {
                    if (key == "PATTERN")
                    {
                        current = new PatternProgram { Index = int.Parse(parts[1], CultureInfo.InvariantCulture), Name = parts.Length > 2 ? parts[2] : parts[1] };
                        programs.Add(current);
                    }
                    else if (current == null)
                    {
                        errors.Add($"pattern text line {lineNo}: '{line}' outside PATTERN ... END");
                    }
                    else if (key == "PINS")
                    {
                        current.Pins.AddRange(parts.Skip(1).Select(t => int.Parse(t, CultureInfo.InvariantCulture)));
                    }
                    else if (key == "END")
                    {
                        current = null;
                    }
                    else if ((key == "V" || key == "C" || key == "T") && (parts.Length >= 2 || current.Pins.Count == 0))
                    {
                        if (current.Pins.Count == 0)
                        {
                            // A part without pins (a K7 file that holds none of them): "V [repeat]".
                            parts = parts.Take(1).Append("").Concat(parts.Skip(1)).ToArray();
                        }
                        string chars = parts[1].ToUpperInvariant();
                        if (chars.Length != current.Pins.Count || chars.Any(t => "01HLXZ-".IndexOf(t) < 0))
                        {
                            errors.Add($"pattern {current.Name} line {lineNo}: '{parts[1]}' is not one of 0 1 H L X per pin ({current.Pins.Count} pins)");
                            continue;
                        }
                        int repeat = parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 1;
                        current.Vectors.Add(new Vector { Kind = key[0], Chars = chars, Repeat = Math.Max(1, repeat) });
                    }
                    else
                    {
                        errors.Add($"pattern {current.Name} line {lineNo}: unknown line '{line}'");
                    }
                }
                catch (FormatException)
                {
                    errors.Add($"pattern text line {lineNo}: bad number in '{line}'");
                }
            }
            return programs;
        }

        /// <summary>
        /// Adds the columns of another part of the same pattern (another K7 file). The parts must
        /// have the same vector lines and repeats.
        /// </summary>
        public bool Join(PatternProgram part)
        {
            if (part.Vectors.Count != Vectors.Count || part.Vectors.Where((t, i) => t.Repeat != Vectors[i].Repeat).Any())
            {
                return false;
            }
            // Columns of pins this pattern already has are not added twice.
            var columns = Enumerable.Range(0, part.Pins.Count).Where(t => !Pins.Contains(part.Pins[t])).ToList();
            Pins.AddRange(columns.Select(t => part.Pins[t]));
            for (int i = 0; i < Vectors.Count; i++)
            {
                Vectors[i].Chars += new string(columns.Select(t => part.Vectors[i].Chars[t]).ToArray());
                if (part.Vectors[i].Kind != 'V')
                {
                    Vectors[i].Kind = part.Vectors[i].Kind;
                }
            }
            return true;
        }

        /// <summary>
        /// The pattern in its text form.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("PATTERN ").Append(Index).Append(' ').Append(Name).Append('\n');
            sb.Append("PINS ").Append(string.Join(" ", Pins)).Append('\n');
            foreach (var vector in Vectors)
            {
                sb.Append(vector.Kind).Append(' ').Append(vector.Chars);
                if (vector.Repeat != 1)
                {
                    sb.Append(' ').Append(vector.Repeat);
                }
                sb.Append('\n');
            }
            return sb.Append("END\n").ToString();
        }
    }
}
