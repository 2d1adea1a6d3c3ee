/*
 * Lightweight pattern record holding identity, name, path and two flags. Each new instance gets a
 * fresh Guid, and NeedForceCompile starts true.
 */
using System;
using System.IO;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Hide)]
    public sealed class PatternInfoDto
    {
        public Guid Guid { get; set; }

        public string Name
        {
            get => PatternName;
            set => PatternName = value;
        }

        public string PatternName { get; set; }
        public string Path { get; set; }

        public bool IsDynamic { get; set; }
        public bool NeedForceCompile { get; set; } = true;

        public PatternInfoDto()
        {
            Guid = Guid.NewGuid();
        }

        public PatternInfoDto(string path, bool isDynamic) : this()
        {
            // The name is the file name without its extension, so dir/abc.pat gives abc. The path
            // is stored exactly as passed, not made absolute.
            PatternName = System.IO.Path.GetFileNameWithoutExtension(path);
            Path = path;
            IsDynamic = isDynamic;
        }

        public override string ToString()
        {
            return $"Pattern: {Name}";
        }
    }
}
