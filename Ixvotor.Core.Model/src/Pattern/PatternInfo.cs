/*
 * Describes one pattern file for storage and copying: identity, file location, compile and
 * download flags, and the slots it has been compiled for. Path resolves against WorkFolder
 * whenever a relative path is known. SetWorkSpace recomputes that relative path from the stored
 * absolute path for a new folder. CompliedSlot records compiled slots, and
 * CompiledMatchAvailableSlot checks it against a FlowCatalog's available slots. CopyFrom and
 * UpdateFrom copy the same subset of fields.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [Storable]
    [DocBrowsable(DocBrowsableState.Hide)]
    public sealed class PatternInfo : ICopiable<PatternInfo>
    {
        private string _path;

        public Guid Guid { get; set; }

        public string Name
        {
            get => PatternName;
            set => PatternName = value;
        }

        [Obsolete]
        public int PatternIndex { get; set; }

        public string PatternName { get; set; }

        [Obsolete]
        public int StartIndex { get; set; }

        [Obsolete]
        public int DeepCount { get; set; }

        [Obsolete]
        public int LineCount { get; set; }

        [Obsolete]
        public int StartBlock { get; set; }

        [Obsolete]
        public int BlockDeep { get; set; }

        public string Path
        {
            get
            {
                // Returns the raw stored path unless both WorkFolder and RelativePath are set.
                // Otherwise it combines them and normalises the result through FileInfo.FullName,
                // so WorkFolder w with RelativePath p\a.pat yields the full path of w\p\a.pat.
                if (string.IsNullOrEmpty(WorkFolder) || RelativePath == null)
                    return _path;
                else
                    return new System.IO.FileInfo(System.IO.Path.Combine(WorkFolder, RelativePath)).FullName;
            }
            set
            {
                // The absolute path is always kept. RelativePath changes only when WorkFolder is
                // set and the file exists, so a missing file leaves any earlier RelativePath in
                // place.
                _path = value;
                if (!string.IsNullOrEmpty(WorkFolder))
                {
                    if (File.Exists(_path))
                    {
                        RelativePath = FileHelper.GetRelativePath(new DirectoryInfo(WorkFolder).FullName, _path);
                    }
                }
            }
        }

        public string RelativePath { get; set; }

        public void SetWorkSpace(string workSpace)
        {
            WorkFolder = workSpace;
            // Passes the stored _path through the setter again so RelativePath is re-derived
            // against the new folder. _path is read directly, bypassing the getter's resolution.
            Path = _path;
        }

        [Obsolete]
        public bool IsSended { get; set; }

        public bool PrepareDown { get; set; }

        [Obsolete]
        public int PatternCompileIndex { get; set; } = int.MaxValue;

        public bool IsDynamic { get; set; }

        public bool IsCompareXChange { get; set; }

        public int PatternLines { get; set; }

        [Obsolete]
        public int EndIndex { get; set; } = int.MaxValue;

        public string WorkFolder = string.Empty;

        [Obsolete]
        public int[] Addr { get; set; } = new int[32];

        public string CompressTime { get; set; } = "00:00:00";

        public string DownTime { get; set; } = "00:00:00";
        public bool IsDown { get; set; }
        public bool IsMarked => false;

        public bool Visiable { get; set; } = true;

        public ConcurrentDictionary<int, int> CompliedSlot { get; set; } = new ConcurrentDictionary<int, int>();

        public bool NeedForceCompile { get; set; }

        public PatternInfo()
        {
            // Each new instance gets a fresh Guid, which CopyFrom and UpdateFrom overwrite with
            // the source's.
            Guid = Guid.NewGuid();
        }

        public PatternInfo(string name, string path, int index) : this()
        {
            PatternName = name;
            // FileInfo.FullName makes a relative path absolute based on the process's current
            // directory.
            this.Path = new FileInfo(path).FullName;
            PatternIndex = index;
        }

        public bool CompiledMatchAvailableSlot(FlowCatalog flowCatalog)
        {
            // True when every available slot number is a key in CompliedSlot. With no available
            // slots, All returns true.
            return flowCatalog.GetAvailableSlotInfos().Select(t => t.No).ToList().All(x => CompliedSlot.ContainsKey(x));
        }

        public void SetPatternCompliedStatus(int slotNo)
        {
            // PrepareDown is set on every call, even when the slot was already recorded.
            PrepareDown = true;
            if (!CompliedSlot.ContainsKey(slotNo))
            {
                CompliedSlot.TryAdd(slotNo, 0);
            }
        }

        public void SetPatternNotCompliedStatus(int slotNo)
        {
            // Removing any one slot sets PrepareDown to false, even if other slots are still
            // recorded as compiled.
            PrepareDown = false;
            if (CompliedSlot.ContainsKey(slotNo))
            {
                CompliedSlot.TryRemove(slotNo, out _);
            }
        }

        public PatternInfo Clone()
        {
            return DataHelper.Copy<PatternInfo>(this);
        }

        /// <summary>
        /// Copies only the listed fields. CompliedSlot, WorkFolder, RelativePath, LineCount,
        /// PatternLines, IsCompareXChange, Visiable, NeedForceCompile and PatternCompileIndex keep
        /// this instance's values.
        /// </summary>
        private void UpdatePayloadFieldsFrom(PatternInfo source)
        {
            Guid = source.Guid;
            PatternIndex = source.PatternIndex;
            PatternName = source.PatternName;
            StartIndex = source.StartIndex;
            EndIndex = source.EndIndex;
            DeepCount = source.DeepCount;
            StartBlock = source.StartBlock;
            BlockDeep = source.BlockDeep;
            // Reads source's resolved absolute path, then this instance's setter re-derives
            // RelativePath against this instance's own WorkFolder.
            Path = source.Path;
            Addr = DataHelper.CopyArray(source.Addr);
            IsSended = source.IsSended;
            PrepareDown = source.PrepareDown;
            CompressTime = source.CompressTime;
            DownTime = source.DownTime;
            IsDown = source.IsDown;
            IsDynamic = source.IsDynamic;
        }

        public void CopyFrom(PatternInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(PatternInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"Pattern: {Name}";
        }
    }
}
