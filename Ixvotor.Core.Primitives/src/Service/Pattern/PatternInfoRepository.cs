/*
 * Keeps all pattern data for one workspace: it builds the folder layout from the current workspace
 * folder, wraps a set of per-name and per-slot storages for loaded, compiled, trim, capture and
 * cycle-index records, and moves those records between memory and JSON or binary files. Callers
 * normally set the workspace first, then load with LoadInfos, and save with SaveLoadInfos or
 * SaveCompileInfos. Change checks compare the stored records with the current catalog entry and
 * the file's last write time to decide whether to recompile or reload. The cycle and line lookups
 * map tester cycles and pattern source lines in both directions. The static original-path
 * dictionary is shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Module = Ixvotor.Core.Globalization.Module;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using System.Runtime.InteropServices;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Shmoo;
using Newtonsoft.Json;


namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class PatternInfoRepository
    {
        /// <summary>
        /// One logger for the whole class, shared by all instances.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public PatternInfoRepository()
        {
            // The cache is created here and the property has no setter, so the dictionary instance
            // stays the same for the object's lifetime.
            CachedPatternCycleIndexExMap = new();
        }

        /// <summary>
        /// Only SetWorkspaceFolder takes this lock.
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// Cycle-index wrappers keyed by pattern name, filled on first request by
        /// LoadPatternCycleIndexEx.
        /// </summary>
        public ConcurrentDictionary<string, PatternCycleIndexEx> CachedPatternCycleIndexExMap
        {
            get;
        }

        /// <summary>
        /// Full path set by SetWorkspaceFolder; empty or unset means every path falls back to the
        /// application root.
        /// </summary>
        private string _CurrentWorkspaceFolder;

        /// <summary>
        /// Returns the resolved path, with the root fallback applied, while GetWorkspaceFolder
        /// returns the raw field, which may be null or empty.
        /// </summary>
        public string GetWorkPacePath()
        {
            return _WorkspacePath;
        }

        /// <summary>
        /// Every path property below is built from this value, so changing the workspace moves all
        /// reads and writes at once.
        /// </summary>
        private string _WorkspacePath { get => string.IsNullOrWhiteSpace(_CurrentWorkspaceFolder) ? ApplicationDataPath.RootPath : _CurrentWorkspaceFolder; }

        /// <summary>
        /// Prefix of the per-slot marker files; a slot number is appended by the three marker
        /// methods below.
        /// </summary>
        public string PatternK7RestK7File { get => _WorkspacePath + @"/PatternK7RestK7File"; }

        /// <summary>
        /// Leaves an empty marker file for the slot, for example
        /// "&lt;workspace&gt;/PatternK7RestK7File_3" for slot 3; the marker's presence alone is the
        /// state CheckK7Reset reads.
        /// </summary>
        public void SetK7ResetBefore(int slotNo)
        {
            var k7From = string.Format("{0}_{1}", PatternK7RestK7File, slotNo);
            if (File.Exists(k7From))
            {
                // An existing marker is left as it is, so calling this twice does no harm.
                return;
            }

            // The handle is disposed at once so the empty file is not left open.
            using (File.Create(k7From))
            {
            }
        }

        /// <summary>
        /// Removes the slot's marker; if it is already gone, nothing happens.
        /// </summary>
        public void SetK7ResetAfter(int slotNo)
        {
            var k7From = string.Format("{0}_{1}", PatternK7RestK7File, slotNo);
            if (File.Exists(k7From))
            {
                File.Delete(k7From);
            }
        }

        public bool CheckK7Reset(int slotNo)
        {
            return File.Exists(string.Format("{0}_{1}", PatternK7RestK7File, slotNo));
        }

        /// <summary>
        /// Pattern name to the path the pattern had before CopyPatternFileToBak moved it to the
        /// backup folder. It is static, so all instances share it.
        /// </summary>
        private static Dictionary<string, string> OriginPathDic = new Dictionary<string, string>();
        /// <summary>
        /// PatternFilePath is only the string; GetPatternFilePath also creates the folder.
        /// </summary>
        public string PatternFilePath { get => _WorkspacePath + @"/Pattern/PatternFile/"; }

        public string GetPatternFilePath()
        {
            return CreateIfNotExist(PatternFilePath);
        }

        public string PatternSourcePath { get => _WorkspacePath + @"/Pattern/PatternData/"; }

        /// <summary>
        /// This and the other "{0}" templates below are format strings filled with a pattern name,
        /// giving one subfolder per pattern under PatternData, for example
        /// "PatternData/P1/CaptureInfo/".
        /// </summary>
        public string CaptureInfoPath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/CaptureInfo/"; }

        public string PatternInfoPath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/LoadedPatternInfo/"; }

        public string PatternInfoCompilePath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/CompiledPatternInfo/"; }

        public string TrimInfoPath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/LoadedTrimOrder/"; }

        public string TrimInfoCompilePath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/CompiledTrimOrder/"; }

        public string PatternRecordPath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/LoadedPatternRecord/"; }

        /// <summary>
        /// The folder is created on every read of this property, so DirectionJsonPath always points
        /// into an existing directory.
        /// </summary>
        public string DirectionPath { get => CreateIfNotExist(_WorkspacePath + @"/Pattern/DirectionTotal/"); }

        public string DirectionJsonPath { get => DirectionPath + "DirectionAll.json"; }

        public string PatternRecordCompilePath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/CompiledPatternRecord/"; }

        private string _RVIPath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/PatternBinary/"; }

        public string PatternCycleIndexPath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/PatternCycleIndex/"; }

        public string PatternPrehandlePath { get => _WorkspacePath + @"/Pattern/PatternData/{0}/PatternPrehandleInfo/"; }

        public string TTRTrimInfoJsonPath { get => _WorkspacePath + @"/Pattern/Summary/TTRRAMFile/Json/"; }

        public string TTRTrimInfoBinPath { get => _WorkspacePath + @"/Pattern/Summary/TTRRAMFile/Bin/"; }

        public string ShmooInfoJsonPath { get => _WorkspacePath + @"/Pattern/Summary/Shmoo/"; }

        public string PatternFileBackUpPath { get => _WorkspacePath + @"/Bak"; }

        public string _ShmooTemp { get => _WorkspacePath + @"/Shmoo/"; }

        public string GetPatternShmooPath(string Path)
        {
            // A dated folder per day, with a caller-chosen subfolder under it. Example:
            // Shmoo/2024-01-31/run1/.
            return CreateIfNotExist(_ShmooTemp + DateTime.Now.ToString("yyyy-MM-dd") + "/" + Path + "/");
        }

        /// <summary>
        /// Fills the pattern-binary template with the pattern name and creates the folder if
        /// needed.
        /// </summary>
        public string GetPatternTempPath(string patternName)
        {
            return CreateIfNotExist(string.Format(_RVIPath, patternName));
        }

        public string GetPatternFileBackUpPath()
        {
            return CreateIfNotExist(PatternFileBackUpPath);
        }

        //获取原始路径
        public string GetAcutalPatternPath(string patternPath)
        {
            // Rebuilds the path under the current workspace from its workspace-relative part, so a
            // path recorded under one workspace root resolves under the current one.
            return Path.Combine(_WorkspacePath, FileHelper.GetRelativePath(_WorkspacePath, patternPath));
        }
        //包含CAP时保存原始路径,将文件复制到bak目录中 path:替换路径 
        public void CopyPatternFileToBak(PatternInfo path)
        {
            // The whole file is read line by line until the first line containing "CAP" in any
            // letter case; files without one are not touched.
            bool IsCapFile = false;
            //判断是否包含CAP文件 若包含将文件转移至bak中.若未包含则不做任何处理
            using (var sr = new StreamReader(path.Path))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.ToUpper().Contains("CAP"))
                    {
                        IsCapFile = true;
                        break;
                    }
                }
            };

            if (IsCapFile)
            {//将文件拷贝到Bak文件中
                // The backup folder is created here if missing.
                var currPath = GetPatternFileBackUpPath();
                var bakFilePath = Path.Combine(currPath, Path.GetFileName(path.Path));
                // Skips the copy when the source already is the backup file, since copying a file
                // onto itself would fail.
                if (!string.Equals(Path.GetFullPath(path.Path), Path.GetFullPath(bakFilePath), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(path.Path, bakFilePath, true);
                }
                if (!OriginPathDic.ContainsKey(path.Name))
                {//不存在把原始数据路径保存起来,若已经存在则修改后的路径还是原始文件路径,保证只保存一次原始数据路径
                    // Only the first path seen for a name is stored, so repeated calls keep the
                    // first recorded path and not the backup path.
                    OriginPathDic.Add(path.Name, path.Path);
                }
                // From here on the caller's PatternInfo points at the backup copy, until one of
                // the ReSetPath overloads restores it.
                path.Path = Path.Combine(currPath, Path.GetFileName(path.Path));
            }
        }

        /// <summary>
        /// Restores a single entry; unlike the list overload, this leaves the dictionary in place.
        /// </summary>
        public void ReSetPath(PatternInfo patternInfos)
        {
            if (OriginPathDic.ContainsKey(patternInfos.Name))
            {
                patternInfos.Path = OriginPathDic[patternInfos.Name];
            }
        }

        /// <summary>
        /// Restores every listed entry, then empties the shared dictionary, so later restores find
        /// nothing until CopyPatternFileToBak runs again.
        /// </summary>
        public void ReSetPath(List<PatternInfo> patternInfos)
        {
            foreach (PatternInfo pattern in patternInfos)
            {
                if (OriginPathDic.ContainsKey(pattern.Name))
                {
                    pattern.Path = OriginPathDic[pattern.Name];
                }
            }
            // A new dictionary replaces the old one for all instances, because the field is
            // static.
            OriginPathDic = new Dictionary<string, string>();
        }
        /// <summary>
        /// Restores only the entry at the index; the index must be inside the list or the indexer
        /// throws.
        /// </summary>
        public void ReSetPath(List<PatternInfo> patternInfos, int index)
        {
            if (OriginPathDic.ContainsKey(patternInfos[index].Name))
            {
                patternInfos[index].Path = OriginPathDic[patternInfos[index].Name];
            }
        }
        /// <summary>
        /// Returns the same path it was given, which lets the path getters both create and return
        /// in one expression.
        /// </summary>
        private string CreateIfNotExist(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
        /// <summary>
        /// Keyed by slot and pattern name; the string argument names the storage.
        /// </summary>
        public InfoStorageWithSlotPerName<TrimOrder> TrimInfoInfoStorage { get; } = new InfoStorageWithSlotPerName<TrimOrder>("TrimInfoJson");

        public InfoStorageWithSlotPerName<TrimOrderCompile> TrimOrderCompileStorage { get; } = new InfoStorageWithSlotPerName<TrimOrderCompile>("TrimInfoCompileJson");
        private PatternInfoStorage<TrimOrder> _ttrTrimInfoPatternInfoStorage = new PatternInfoStorage<TrimOrder>("TTRTrimInfoJson");

        /// <summary>
        /// These name-only storages hold one record per pattern, with no slot dimension.
        /// </summary>
        public InfoStorageWithNamePerName<PatternRecordLoad> PatternRecordStorage { get; } = new InfoStorageWithNamePerName<PatternRecordLoad>("PatternRecord");

        public InfoStorageWithNamePerName<PatternCycleIndex> PatternCycleIndexStorage { get; } = new InfoStorageWithNamePerName<PatternCycleIndex>("PatternCycleIndex");

        public InfoStorageWithNamePerName<PatternRecordCompile> PatternRecordCompileStorage { get; } = new InfoStorageWithNamePerName<PatternRecordCompile>("PatternRecordCompile");

        public InfoStorageWithSlotPerName<PatternOrderInfo> PatternOrderInfoStorage { get; } = new InfoStorageWithSlotPerName<PatternOrderInfo>("PatternInfoJson");

        public InfoStorageWithSlotPerName<PatternOrderInfoCompile> PatternOrderInfoCompileStorage { get; } = new InfoStorageWithSlotPerName<PatternOrderInfoCompile>("PatternOrderInfoCompile");

        public InfoStorageWithSlotPerName<CaptureInfo> CaptureInfoInfoStorage { get; } = new InfoStorageWithSlotPerName<CaptureInfo>("CaptureInfoJson");

        /// <summary>
        /// Regex.Split cuts the template at its "{n}" placeholder, so
        /// ".../PatternData/{0}/CaptureInfo/" gives ".../PatternData/". Each subfolder there is
        /// taken as a pattern name, and that pattern's subfolder is deleted. For a path without a
        /// placeholder, every formatted path equals the path itself, so the whole folder is deleted
        /// on the first pass when it has any subfolder.
        /// </summary>
        private void EmptyFile(string path)
        {
            var mpDataFile = Regex.Split(path, "{[0-9]}")[0];
            if (!Directory.Exists(mpDataFile))
            {
                return;
            }

            var dir = new DirectoryInfo(mpDataFile);
            var dirs = dir.GetDirectories();
            for (int i = 0; i < dirs.Length; i++)
            {
                try
                {
                    var filename = dirs[i].Name;
                    var filepath = string.Format(path, filename);

                    if (Directory.Exists(filepath))
                    {
                        Directory.Delete(filepath, true);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    throw new IxvotorException(Level.Error, Module.PatternEngine, "_10133", ex, dirs[i].Name);
                }
            }
        }

        /// <summary>
        /// Same as the overload above but limited to the given pattern names; a name whose folder
        /// does not exist is skipped.
        /// </summary>
        private void EmptyFile(string path, IList<string> patternName)
        {
            var mpDataFile = Regex.Split(path, "{[0-9]}")[0];
            if (!Directory.Exists(mpDataFile))
            {
                return;
            }

            var dir = new DirectoryInfo(mpDataFile);
            var dirs = dir.GetDirectories();
            foreach (string ptaName in patternName)
            {
                try
                {
                    var filename = ptaName;
                    var filepath = string.Format(path, filename);

                    if (Directory.Exists(filepath))
                    {
                        Directory.Delete(filepath, true);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    throw new IxvotorException(Level.Error, Module.PatternEngine, "_10133", ex, ptaName);
                }
            }
        }

        /// <summary>
        /// Runs only when the target differs from the stored workspace. Since SetWorkspaceFolder
        /// stores a full path, a relative or otherwise different spelling of the same folder also
        /// counts as different.
        /// </summary>
        public void PatternBeforeSaveAs(FlowCatalog flowCatalog, string path)
        {

            if (path != _CurrentWorkspaceFolder)
            {
                // Clears only the in-memory records; the files under the old workspace stay as
                // they are.
                ClearTrimInfoCompiles();
                ClearCaptureInfos();
                ClearPatternInfoCompiles();
                ClearPatternRecordCompile();
                ClearPatternInfosNor();
                ClearPatternRecordNor();
                ClearTrimInfos();
                ClearTTRTrimInfos();
                ClearPatternInfosRam();
                ClearPatternRecordRam();
                List<PatternInfo> listPatternInfo = new List<PatternInfo>();
                // Each catalog pattern is replaced by a fresh PatternInfo with only name, path,
                // index and IsDynamic copied, so any other per-pattern setting on the old entries
                // is not carried over.
                flowCatalog.GetEnumerable<PatternInfo>().ForAll(x => { var patternInfo = new PatternInfo(x.Name, x.Path, x.PatternIndex); patternInfo.IsDynamic = x.IsDynamic; listPatternInfo.Add(patternInfo); });
                flowCatalog.Update<PatternInfo>(listPatternInfo);
            }

        }

        /// <summary>
        /// Deletes each pattern data folder whose name is not in source and is not a
        /// "&lt;name&gt;_Child_" folder of a listed name. Child folders are appended to the
        /// caller's list. Example: source ["A"] with folders A, A_Child_1 and B deletes B and turns
        /// the list into ["A", "A_Child_1"].
        /// </summary>
        public void ClearCacheFromSoure(IList<string> source)
        {
            if (!Directory.Exists(PatternSourcePath))
            {
                return;
            }

            var dir = new DirectoryInfo(PatternSourcePath);
            var dirs = dir.GetDirectories();
            for (int i = 0; i < dirs.Length; i++)
            {
                var dirName = dirs[i];
                if (!source.Contains(dirName.Name) && !source.Any(x => dirName.Name.StartsWith(x + "_Child_")))
                {
                    Directory.Delete(dirName.FullName, true);
                }
                // The list is changed while the loop runs, so a child folder met later also
                // matches child names added earlier.
                if (source.Any(x => dirName.Name.StartsWith(x + "_Child_")))
                {
                    source.Add((dirName.Name));
                }
            }
        }

        /// <summary>
        /// ClearCacheFromSoure runs first because it removes stale folders and adds child pattern
        /// names to sourcePattern, and every later load reads that extended list.
        /// </summary>
        public void LoadInfos(FlowCatalog flowCatalog, int slotNo)
        {
            var sourcePattern = flowCatalog.GetEnumerable<PatternInfo>().Select(x => x.PatternName).ToList();
            ClearCacheFromSoure(sourcePattern);
            LoadPatternRecordCompile(sourcePattern);
            LoadPatternRecord(sourcePattern);
            LoadPatternCycleIndex(sourcePattern);
            LoadCaptureInfos(slotNo, sourcePattern);
            LoadTrimInfos(slotNo, sourcePattern);
            // The TTR trim load takes no name filter and reads every file in its folder for the
            // slot.
            LoadTTRTrimInfos(slotNo);
            LoadTrimInfoCompiles(slotNo, sourcePattern);
            LoadPatternInfos(slotNo, sourcePattern);
            LoadPatternInfoCompiles(slotNo, sourcePattern);
        }

        /// <summary>
        /// Writes the compile-side records; the cycle index is also written by SaveLoadInfos.
        /// </summary>
        public void SaveCompileInfos()
        {
            SavePatternRecordCompile();
            SaveTrimInfoCompiles();
            SavePatternInfoCompiles();
            SaveCaptureInfos();
            SavePatternCycleIndex();
        }

        public void SaveLoadInfos()
        {
            SaveTrimInfos();
            SavePatternRecord();
            SavePatternInfos();
            SaveTTRTrimInfosToJson();
            SavePatternCycleIndex();
        }

        public void SaveInfos()
        {
        }

        /// <summary>
        /// Names are read before the NOR records are removed, since the folder deletes need them
        /// and ClearPatternRecordNor drops them from storage.
        /// </summary>
        public void ClearLoadInfoNor()
        {
            var listName = GetAllPatternRecordNor().Select(x => x.PatternName).ToList();
            EmptyFile(PatternRecordPath, listName);

            EmptyFile(PatternInfoPath, listName);
            ClearPatternInfosNor();
            ClearPatternRecordNor();
        }
        /// <summary>
        /// Same order as the NOR variant, but the trim and TTR folders are wiped for all patterns,
        /// not only the RAM ones.
        /// </summary>
        public void ClearLoadInfoRam()
        {
            var listName = GetAllPatternRecordRam().Select(x => x.PatternName).ToList();
            EmptyFile(PatternRecordPath, listName);
            EmptyFile(TrimInfoPath);
            EmptyFile(TTRTrimInfoJsonPath);
            EmptyFile(TTRTrimInfoBinPath);
            EmptyFile(PatternInfoPath, listName);
            ClearTrimInfos();
            ClearTTRTrimInfos();
            ClearPatternInfosRam();
            ClearPatternRecordRam();
        }


        /// <summary>
        /// Deletes the compiled and capture folders of all patterns, then the in-memory compiled
        /// records, then the loaded NOR and RAM data. The last two calls still work because the
        /// loaded pattern records are not cleared before them.
        /// </summary>
        public void ClearPatternInfo()
        {
            EmptyFile(CaptureInfoPath);
            EmptyFile(TrimInfoCompilePath);
            EmptyFile(PatternRecordCompilePath);
            EmptyFile(PatternInfoCompilePath);
            EmptyFile(PatternCycleIndexPath);

            ClearTrimInfoCompiles();
            ClearCaptureInfos();
            ClearPatternInfoCompiles();
            ClearPatternRecordCompile();
            ClearLoadInfoNor();
            ClearLoadInfoRam();
        }

        public void SavePatternPreHandleInfo(PatternPreHandleInfo patternPreHandleInfo)
        {

            // The pre-handle record is written into the pattern's own PatternPrehandleInfo folder,
            // under the pattern name.
            InfoStorageWithNamePerName<PatternPreHandleInfo>.SaveToJson<PatternPreHandleInfo>(string.Format(PatternPrehandlePath, patternPreHandleInfo.PatternName), patternPreHandleInfo.PatternName, patternPreHandleInfo);

        }

        public PatternPreHandleInfo LoadPatternPreHandleInfo(string patternName)
        {

            return InfoStorageWithNamePerName<PatternPreHandleInfo>.LoadFromJson<PatternPreHandleInfo>(string.Format(PatternPrehandlePath, patternName), patternName);

        }

        /// <summary>
        /// The first wrapper built for a name is returned on every later call. When two callers
        /// miss at the same time, TryAdd keeps one wrapper and the other caller returns the one it
        /// built.
        /// </summary>
        public PatternCycleIndexEx LoadPatternCycleIndexEx(string patternName)
        {

            if (!CachedPatternCycleIndexExMap.TryGetValue(patternName, out var patternCycleIndexEx))
            {
                patternCycleIndexEx = new PatternCycleIndexEx(GetPatternCycleIndex(patternName));
                CachedPatternCycleIndexExMap.TryAdd(patternName, patternCycleIndexEx);
            }
            return patternCycleIndexEx;
        }

        /// <summary>
        /// 根据Cycle值获取行.
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="cycle"></param>
        /// <param name="patternCycleIndex"></param>
        /// <returns>没有对应的行则返回0</returns>
        public int GetErrorLineFormCycle(string patternName, int cycle, PatternCycleIndexEx patternCycleIndex)
        {
            if (cycle < 0)
            {
                logger.Warn($"cycle值小于0, Cycle: {cycle}");
                cycle = 0;
            }

            if (patternCycleIndex == null)
            {
                throw new IxvotorException(Level.Error, Module.PatternEngine, "_10106", null, patternName);
            }
            try
            {
                int result = 0;
                // An exact cycle hit returns the line of the first listed entry with that cycle.
                if (patternCycleIndex.CycleInfoByCyleDictioanry.ContainsKey(cycle))
                {
                    result = patternCycleIndex.OrderByDescendingCycleInfos.FirstOrDefault(x => x.Cycle == cycle).Line;
                    logger.Debug("GetErrorLineFormCycle: cycle:{0},result:{1} Any(x => x.Cycle == cycle)", cycle, result);
                    return result;
                }
                var target = patternCycleIndex.OrderByDescendingCycleInfos.FirstOrDefault(x => (cycle - x.Cycle) > 0);
                if (target != null)
                {
                    // The next entry above the anchor caps the result. A later entry covers cycles
                    // Cycle - Repeat + 1 through Cycle, so with Cycle 110 and Repeat 6 that block
                    // starts at 105, and a request of 105 returns that entry's line. A computed
                    // line past that entry's line also returns it.
                    var last = patternCycleIndex.OrderByAscendingCycleInfos.FirstOrDefault(x => (x.Cycle - target.Cycle) > 0);
                    result = target.Line + (cycle - target.Cycle);
                    if (last != null)
                    {
                        if (result > last.Line || last.Cycle - last.Repeat + 1 == cycle)
                        {
                            return last.Line;
                        }
                    }
                    // A computed line beyond the pattern's last line is reported as not found and
                    // gives 0.
                    if ((target.Line + (cycle - target.Cycle)) > patternCycleIndex.MaxLine)
                    {
                        logger.Warn($"未找到 cycle 对应行数, cycle：{cycle}, 计算行:{target.Line + (cycle - target.Cycle)}, 实际最大行:{patternCycleIndex.MaxLine}");
                        return 0;
                    }

                    logger.Debug("GetErrorLineFormCycle: cycle:{0},result:{1} target != null", cycle, result);
                    return result;
                }
                // No recorded cycle lies below the request: a cycle within the first entry's
                // repeat block is on that entry's line, others are offset from the single-repeat
                // entry's line.
                var first = patternCycleIndex.OrderByAscendingCycleInfos.FirstOrDefault();
                if (first != null && first.Cycle - first.Repeat < cycle)
                {
                    return first.Line;
                }
                if (patternCycleIndex.RepeatOnceOnly != null)
                {
                    // The request is offset from the line of the entry that repeats only once.
                    result = cycle + patternCycleIndex.RepeatOnceOnly.Line;
                    logger.Debug("GetErrorLineFormCycle: cycle:{0},result:{1} Any(x => x.Repeat == 1)", cycle, result);
                    return result;
                }
                logger.Warn($"未找到 cycle 对应行数，cycle：{cycle},计算行:{target.Line + (cycle - target.Cycle)}, 实际最大行:{patternCycleIndex.MaxLine}");
                return 0;

            }
            catch (Exception)
            {
                logger.Warn($"未找到 cycle 对应行数，cycle：{cycle}, 实际最大行:{patternCycleIndex.MaxLine}");
                return 0;
            }
        }

        /// <summary>
        /// 根据Line值获取Cycle.
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="lineNo"></param>
        /// <param name="patternCycleIndex"></param>
        /// <returns></returns>
        public HashSet<int> GetCycleFormLine(string patternName, int lineNo, PatternCycleIndexEx patternCycleIndex)
        {
            var cycles = new HashSet<int>();
            if (lineNo < 0)
            {
                logger.Warn($"Line No < 0, Line No: {lineNo}");
                lineNo = 0;
            }

            if (patternCycleIndex == null)
            {
                throw new IxvotorException(Level.Error, Module.PatternEngine, "_10106", null, patternName);
            }

            try
            {

                if (patternCycleIndex.CycleInfoByLineDictioanry.ContainsKey(lineNo))
                {
                    foreach (CycleInfo info in patternCycleIndex.CycleTumple.Where(x => x.Line == lineNo))
                    {
                        for (int i = 0; i < info.Repeat; i++)
                        {
                            cycles.Add(info.Cycle - i);
                        }
                    }
                    return cycles;
                }

                var target = patternCycleIndex.OrderByDescendingCycleInfos.FirstOrDefault(x => (lineNo - x.Line) > 0);
                if (target != null)
                {
                    var delta = lineNo - target.Line;
                    // Lines past the pattern's last line yield an empty set; the exception object
                    // is only logged, not thrown.
                    if (lineNo > patternCycleIndex.MaxLine)
                    {
                        IxvotorException cancellationTokenCancelException = new IxvotorException(Level.Error, Module.Pattern, "_10162", null, patternName, lineNo);
                        logger.Warn(cancellationTokenCancelException);
                        return new HashSet<int>();
                    }

                    logger.Debug("GetCycleFormLine: row:{0},result:{1} target != null", lineNo, cycles);
                    foreach (CycleInfo info in patternCycleIndex.CycleTumple.Where(x => x.Line == target.Line))
                    {
                        for (int i = 0; i < info.Repeat; i++)
                        {
                            cycles.Add(info.Cycle - i + delta);
                        }
                    }
                    return cycles;
                }
                // This point is reached only when no entry lies below the line, so delta is zero
                // or negative and the cycles of the first entry are shifted down.
                if (patternCycleIndex.CycleTumple != null)
                {
                    var firstLine = patternCycleIndex.CycleTumple.First();
                    var delta = lineNo - firstLine.Line;

                    logger.Debug("GetCycleFormLine: cycle:{0},result:{1} Any(x => x.Repeat == 1)", lineNo, cycles);
                    foreach (CycleInfo info in patternCycleIndex.CycleTumple.Where(x => x.Line == firstLine.Line))
                    {
                        for (int i = 0; i < info.Repeat; i++)
                        {
                            cycles.Add(info.Cycle - i + delta);
                        }
                    }
                    return cycles;
                }
                IxvotorException exception = new IxvotorException(Level.Error, Module.Pattern, "_10162", null, patternName, lineNo);
                logger.Warn(exception);
                return cycles;
            }
            catch (Exception)
            {
                IxvotorException exception = new IxvotorException(Level.Error, Module.Pattern, "_10162", null, patternName, lineNo);
                logger.Warn(exception);
                return cycles;
            }
        }

        /// <summary>
        /// Set _CurrentWorkspaceFolder.
        /// </summary>
        /// <param name="path"></param>
        /// <exception cref="IxvotorException"></exception>
        public void SetWorkspaceFolder(string path)
        {
            // The folder is stored as a full path, so relative input is resolved against the
            // process's current directory at this moment.
            lock (lockObj)
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    try
                    {
                        _CurrentWorkspaceFolder = new DirectoryInfo(path).FullName;
                    }
                    catch (Exception ex)
                    {
                        // On an invalid path the field is reset before throwing, so paths fall
                        // back to the application root and do not keep the previous workspace.
                        _CurrentWorkspaceFolder = string.Empty;
                        throw new IxvotorException(Level.Error, Module.PatternEngine, "_10150", ex, path);
                    }
                }
                else
                {
                    _CurrentWorkspaceFolder = string.Empty;
                }
            }
        }

        public string GetWorkspaceFolder()
        {

            return _CurrentWorkspaceFolder;
        }

        /// <summary>
        /// 检查装载的数据文件是否存在
        /// </summary>
        public string CheckPatternFileExist(IFlowCatalog catalog)
        {

            // Missing pattern files are collected into one message; an empty string means every
            // file was found.
            StringBuilder builder = new StringBuilder();
            IEnumerable<PatternInfo> enumerable = catalog.GetEnumerable<PatternInfo>();
            string message = string.Empty;
            int count = 0;
            foreach (PatternInfo x in enumerable)
            {
                // A pattern whose path is gone but which has a copy named "<PatternName>.atp" in
                // the pattern file folder is repointed to that copy in the catalog entry.
                if (!File.Exists(x.Path) && File.Exists(PatternFilePath + x.PatternName + ".atp"))
                {
                    x.Path = PatternFilePath + x.PatternName + ".atp";
                }
                var fileName = x.Path ?? "";
                // A path is accepted as is or with ".atp" appended. count <= 3 lets at most four
                // names into the message, each followed by a comma.
                if (!File.Exists(fileName) && !File.Exists(fileName + ".atp") && count <= 3)
                {
                    message = message + x.PatternName + ",";
                    count++;
                }
            }

            // A fixed message line follows the names only when at least one file is missing.
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.AppendLine(message);
                builder.AppendLine("等文件不存在");
            }
            return builder.ToString();
        }

        /// <summary>
        /// 加载时强制编译数据.
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="result"></param>
        public void SetForceCompile(string patternName, bool result, FlowCatalog catalog)
        {
            var patterns = catalog.GetEnumerable<PatternInfo>();
            // Only the first catalog entry with the name gets the flag; if none matches, nothing
            // changes.
            if (patterns.Any(x => x.PatternName == patternName))
            {
                patterns.FirstOrDefault(x => x.PatternName == patternName).NeedForceCompile = result;
            }
        }

        /// <summary>
        /// 所有数据强制编译数据.
        /// </summary>
        public void SetAllForceCompile(FlowCatalog catalog)
        {
            // Marks every pattern in the catalog for forced recompilation.
            catalog.GetEnumerable<PatternInfo>().ForAll(x => x.NeedForceCompile = true);
        }

        public void UpdatePatternMarkedInfo(IFlowCatalog catalog)
        {
        }

        public void UpdateTrimInfos(TrimOrder TrimInfoInfo, int slotNo)
        {
            TrimInfoInfoStorage.UpdateInfos(TrimInfoInfo, slotNo);
        }

        public void SaveTrimInfos()
        {
            TrimInfoInfoStorage.SaveInfos(TrimInfoPath);
        }

        public void ClearTrimInfos()
        {
            TrimInfoInfoStorage.Clear();
        }

        public void LoadTrimInfos(int slotNo, IList<string> source)
        {
            TrimInfoInfoStorage.LoadInfos(slotNo, TrimInfoPath, source);
        }

        public TrimOrder GetTrimInfo(string patName, int slotNo)
        {
            return TrimInfoInfoStorage.GetInfoByPatNameWithSlot(patName, slotNo);
        }

        public void UpdateTrimInfoCompiles(TrimOrderCompile TrimInfoInfo, int slotNo)
        {
            TrimOrderCompileStorage.UpdateInfos(TrimInfoInfo, slotNo);
        }

        public void SaveTrimInfoCompiles()
        {
            TrimOrderCompileStorage.SaveInfos(TrimInfoCompilePath);
        }

        public void ClearTrimInfoCompiles()
        {
            TrimOrderCompileStorage.Clear();
        }

        public void LoadTrimInfoCompiles(int slotNo, IList<string> source)
        {
            TrimOrderCompileStorage.LoadInfos(slotNo, TrimInfoCompilePath, source);
        }

        public TrimOrderCompile GetTrimInfoCompile(string patName, int slotNo)
        {
            return TrimOrderCompileStorage.GetInfoByPatNameWithSlot(patName, slotNo);
        }

        /// <summary>
        /// 把编译形式TrimOrder转为加载形式TrimOrder，后期有优化空间
        /// </summary>
        public void MapTrimOrderCompileToTrimOrder()
        {
            var dict = new Dictionary<int, List<TrimOrder>>();
            // Compiled trim orders are grouped by slot and mapped to load form, then handed to the
            // load storage as a whole per-slot set.
            foreach ((var slotNo, _, var item) in TrimOrderCompileStorage.GetAllInfoTuples())
            {
                if (!dict.ContainsKey(slotNo))
                {
                    dict.Add(slotNo, new List<TrimOrder>());
                }
                dict[slotNo].Add(PatternMapper.Mapper.Map<TrimOrder>(item));
            }
            TrimInfoInfoStorage.Update(dict);
        }

        public void UpdatePatternRecord(PatternRecordLoad PatternRecord)
        {
            PatternRecordStorage.UpdateInfos(PatternRecord);
        }

        public void AddNewPatternRecord(PatternRecordLoad PatternRecord)
        {
            UpdatePatternRecord(PatternRecord);
        }

        public void SavePatternRecord()
        {
            PatternRecordStorage.SaveInfos(PatternRecordPath);
        }

        public void ClearPatternRecord()
        {
            PatternRecordStorage.Clear();
        }


        /// <summary>
        /// A record with IsDynamic false counts as NOR and one with IsDynamic true as RAM; the
        /// split methods below use the same rule.
        /// </summary>
        public bool HasNor() { return GetAllPatternRecord().Any(x=>!x.IsDynamic); }
        
        public bool HasRam() { return GetAllPatternRecord().Any(x => x.IsDynamic); }
        
        public void ClearPatternRecordNor()
        {
            var list = GetAllPatternRecord().Where(x => !x.IsDynamic).Select(t => t.PatternName).ToList();
            PatternRecordStorage.Remove(list);
        }
        public void ClearPatternRecordRam()
        {
            var list = GetAllPatternRecord().Where(x => x.IsDynamic).Select(t => t.PatternName).ToList();
            PatternRecordStorage.Remove(list);
        }
        
        public void LoadPatternRecord(IList<string> source)
        {
            PatternRecordStorage.LoadInfos(PatternRecordPath, source);
        }

        public PatternRecordLoad GetPatternRecord(string name)
        {
            return PatternRecordStorage.GetInfo(name);
        }
        
        public IList<PatternRecordLoad> GetAllPatternRecord()
        {
            return PatternRecordStorage.GetAllInfos();
        }
        public IList<PatternRecordLoad> GetAllPatternRecordNor()
        {
            return PatternRecordStorage.GetAllInfos().Where(x => !x.IsDynamic).ToList();
        }
        public IList<PatternRecordLoad> GetAllPatternRecordRam()
        {
            return PatternRecordStorage.GetAllInfos().Where(x => x.IsDynamic).ToList();
        }

        /// <summary>
        /// Every record gets the same HashSet instance, so a later change to the caller's set is
        /// seen by all records.
        /// </summary>
        public void SetLoadSlotInfo(HashSet<int> slots)
        {
            foreach (PatternRecordLoad record in PatternRecordStorage.GetAllInfos())
            {
                record.SlotNumbers = slots;
                PatternRecordStorage.UpdateInfos(record);
            }
        }

        /// <summary>
        /// True as soon as any record's slot set differs in sequence from the given one; with no
        /// records it returns false.
        /// </summary>
        public bool IsLoadSlotInfoChanged(HashSet<int> slots)
        {
            foreach (PatternRecordLoad record in PatternRecordStorage.GetAllInfos())
            {
                if (!record.SlotNumbers.SequenceEqual(slots))
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdatePatternCycleIndex(PatternCycleIndex PatternRecord)
        {
            PatternCycleIndexStorage.UpdateInfos(PatternRecord);
        }

        public void AddNewPatternCycleIndex(PatternCycleIndex PatternRecord)
        {
            UpdatePatternCycleIndex(PatternRecord);
        }

        public void SavePatternCycleIndex()
        {
            PatternCycleIndexStorage.SaveInfos(PatternCycleIndexPath);
        }

        public void ClearPatternCycleIndex()
        {
            PatternCycleIndexStorage.Clear();
        }

        public void LoadPatternCycleIndex(IList<string> source)
        {
            PatternCycleIndexStorage.LoadInfos(PatternCycleIndexPath, source);
        }

        public PatternCycleIndex GetPatternCycleIndex(string name)
        {
            return PatternCycleIndexStorage.GetInfo(name);
        }

        public IList<PatternCycleIndex> GetAllPatternCycleIndex()
        {
            return PatternCycleIndexStorage.GetAllInfos();
        }

        public void UpdatePatternRecordCompile(PatternRecordCompile PatternRecord)
        {
            PatternRecordCompileStorage.UpdateInfos(PatternRecord);
        }

        public void AddNewPatternRecordCompile(PatternRecordCompile PatternRecord)
        {
            UpdatePatternRecordCompile(PatternRecord);
        }

        public void SavePatternRecordCompile()
        {
            PatternRecordCompileStorage.SaveInfos(PatternRecordCompilePath);
        }

        public void ClearPatternRecordCompile()
        {
            PatternRecordCompileStorage.Clear();
        }

        public void LoadPatternRecordCompile(IList<string> source)
        {
            PatternRecordCompileStorage.LoadInfos(PatternRecordCompilePath, source);
        }

        public PatternRecordCompile GetPatternRecordCompile(string name)
        {
            return PatternRecordCompileStorage.GetInfo(name);
        }

        /// <summary>
        /// True means the pattern needs recompiling. That is the case when there is no compile
        /// record, when a dynamic record's trim storage is not RAM, when the dynamic, compare-X or
        /// relative-path settings differ from the catalog entry, when the per-slot channel mapping
        /// changed, or when the file's last write time differs.
        /// </summary>
        public bool IsCompileChanged(FlowCatalog flowCatalog, PatternInfo patternName)
        {
            string path = patternName.Path;
            var recordCompile = GetPatternRecordCompile(patternName.PatternName);
            if (recordCompile != null)
            {
                if ((recordCompile.IsDynamic && (recordCompile.TrimStorageType != TrimStorageType.Ram))) return true;
                if (patternName.IsDynamic != recordCompile.IsDynamic) return true;
                if (patternName.IsCompareXChange != recordCompile.IsCompareXChange) return true;
                if (patternName.RelativePath != recordCompile.PatternFilePath) return true;

                try
                {
                    IEnumerable<SlotInfo> slotInfos = flowCatalog.GetEnumerable<SlotInfo>();
                    PatternRecordCompile patternRecordCompile = GetPatternRecordCompile(patternName.PatternName);
                    if (patternRecordCompile.ChannelInfo == null)
                    {
                        patternRecordCompile.ChannelInfo = new();
                    }
                    // An empty channel map is first filled from the catalog, one channel set per
                    // pin per slot in PinNames order, and saved; that check then passes without
                    // comparing.
                    if (patternRecordCompile.ChannelInfo.Count == 0)
                    {
                        foreach (var item in slotInfos)
                        {
                            IEnumerable<ChannelInfo> slotChannel = flowCatalog.GetEnumerable<ChannelInfo>().Where(x => x.SlotNo.Equals(item.No));
                            patternRecordCompile.ChannelInfo.TryAdd(item.No, new List<HashSet<int>>());
                            foreach (string singnal in patternRecordCompile.PinNames)
                            {
                                HashSet<int> channelNos = slotChannel.Where(x => x.Name == singnal).Select(t => t.No).ToHashSet();
                                patternRecordCompile.ChannelInfo[item.No].Add(channelNos);
                            }
                        }
                        UpdatePatternRecordCompile(patternRecordCompile);
                    }
                    else
                    {
                        foreach (var item in slotInfos)
                        {
                            IEnumerable<ChannelInfo> slotChannel = flowCatalog.GetEnumerable<ChannelInfo>().Where(x => x.SlotNo.Equals(item.No));
                            foreach (string singnal in patternRecordCompile.PinNames)
                            {
                                HashSet<int> channelNos = slotChannel.Where(x => x.Name == singnal).Select(t => t.No).ToHashSet();
                                // Each pin's stored channel set for the slot is compared with the
                                // channels the catalog now assigns to that pin name. A slot
                                // missing from the stored map throws, and the catch below turns
                                // that into a recompile.
                                if (patternRecordCompile.ChannelInfo[item.No][patternRecordCompile.PinNames.IndexOf(singnal)].SequenceEqual(channelNos) == false)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    //出错情况下自动重新编译！
                    return true;
                }

                // The timestamp check runs only after all setting checks pass; a source file that
                // no longer exists throws rather than returning a result.
                if (File.Exists(path))
                {
                    FileInfo fileInfo = new FileInfo(path);
                    return fileInfo.LastWriteTime != recordCompile.LastWriteTime;
                }

                throw new IxvotorException(Level.Error, Module.PatternEngine, "_10137", null, patternName);
            }
            return true;
        }
        /// <summary>
        /// True means the NOR data must be reloaded. The reasons checked are a compile time that
        /// differs between the load and compile records, no load record or load time, changed
        /// settings, and a changed last write time. A missing source file throws.
        /// </summary>
        public bool IsNorLoadChanged(PatternInfo patternName)
        {
            var pattnRecordLoad = GetPatternRecord(patternName.PatternName);
            var patternRecordCompile = GetPatternRecordCompile(patternName.PatternName);
            if (patternRecordCompile != null && pattnRecordLoad != null)
            {
                if (pattnRecordLoad.CompiledTime != patternRecordCompile.CompiledTime)
                {
                    return true;
                }
            }

            string path = patternName.Path;
            if (pattnRecordLoad == null)
            {
                return true;
            }

            if (pattnRecordLoad.LoadTime == null)
            {
                return true;
            }

            if (patternName.IsDynamic != pattnRecordLoad.IsDynamic) return true;
            if (patternName.IsCompareXChange != pattnRecordLoad.IsCompareXChange) return true;
            if (patternName.RelativePath != pattnRecordLoad.PatternFilePath) return true;

            if (File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                return fileInfo.LastWriteTime != pattnRecordLoad.LastWriteTime;
            }

            throw new IxvotorException(Level.Error, Module.PatternEngine, "_10137", null, patternName);
        }
        /// <summary>
        /// Uses the path stored in the load record, resolved under the current workspace, not the
        /// catalog path. A missing record or file counts as changed.
        /// </summary>
        public bool IsChanged(string patternName)
        {
            var pattnRecordLoad = GetPatternRecord(patternName);
            if (pattnRecordLoad == null)
            {
                return true;
            }

            string path = Path.Combine(_WorkspacePath, pattnRecordLoad.PatternFilePath ?? string.Empty);//如果做了修改，伪装或时间不一样
            if (File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                return fileInfo.LastWriteTime != pattnRecordLoad.LastWriteTime;
            }

            return true;
        }
        /// <summary>
        /// Keeps the compile records whose name matches a DTO with HasSelect set.
        /// </summary>
        public List<PatternRecordCompile> GetPatternRecordCompileFromPatternSourceDto(IList<PatternSourceInDto> patternSourceDtos)
        {
            var records = PatternRecordCompileStorage.GetAllInfos().Where(x => patternSourceDtos.Any(y => y.PatternName == x.PatternName && y.HasSelect)).ToList();
            return records;
        }

        public IList<PatternSourceOutDto> GetPatternLoadedSourceDto()
        {
            var result = PatternRecordStorage.GetAllInfos().ToList();
            return PatternMapper.Mapper.Map<List<PatternSourceOutDto>>(result);
        }

        public IList<PatternRecordCompile> GetAllPatternRecordCompile()
        {
            return PatternRecordCompileStorage.GetAllInfos();
        }

        /// <summary>
        /// Lists all compiled patterns as DTOs and marks those that also have a loaded record as
        /// selected.
        /// </summary>
        public IList<PatternSourceInDto> GetPatternSourceCanSelect()
        {
            IList<PatternRecordLoad> recordlist = GetAllPatternRecord();
            var patternInDtos = PatternMapper.Mapper.Map<List<PatternSourceInDto>>(PatternRecordCompileStorage.GetAllInfos());
            patternInDtos.ForEach(x =>
            {
                if (recordlist.Any(y => y.PatternName == x.PatternName))
                {
                    x.HasSelect = true;
                }
            });
            return patternInDtos;
        }


        public void UpdatePatternInfos(PatternOrderInfo patternOrderInfo, int slotNo)
        {
            PatternOrderInfoStorage.UpdateInfos(patternOrderInfo, slotNo);
        }

        public List<string> GetPinNameFromPatternName(string patternName)
        {
            // With no loaded record, an empty list is returned instead of null.
            return PatternRecordStorage.GetInfo(patternName)?.PinNames ?? new List<string>();
        }

        public void SavePatternInfos()
        {
            PatternOrderInfoStorage.SaveInfos(PatternInfoPath);
        }

        public void ClearPatternInfos()
        {
            PatternOrderInfoStorage.Clear();
        }
        public void ClearPatternInfosNor()
        {
            // The matching tuples are copied to a list first, so the deletes do not run while the
            // storage's tuple sequence is being enumerated.
            PatternOrderInfoStorage.GetAllInfoTuples().Where(x => x.Item3.PatternType.Equals(PatternType.Nor)).ToList().ForEach(x => PatternOrderInfoStorage.Delete(x.Pattern, x.Slot));
        }
        public void ClearPatternInfosRam()
        {
            PatternOrderInfoStorage.GetAllInfoTuples().Where(x => x.Item3.PatternType.Equals(PatternType.Ram)).ToList().ForEach(x => PatternOrderInfoStorage.Delete(x.Pattern, x.Slot));
        }

        public void LoadPatternInfos(int slotNo, IList<string> source)
        {
            PatternOrderInfoStorage.LoadInfos(slotNo, PatternInfoPath, source);
        }

        public PatternOrderInfo GetAllPatternInfosWithSlot(string patName, int slotNo)
        {
            return PatternOrderInfoStorage.GetInfoByPatNameWithSlot(patName, slotNo);
        }

        public IList<PatternOrderInfo> GetAllPatternInfos()
        {
            return PatternOrderInfoStorage.GetInfosByAllSlot().ToList();
        }
        public IList<PatternOrderInfo> GetAllPatternInfosNor()
        {
            return PatternOrderInfoStorage.GetInfosByAllSlot().Where(x => x.PatternType.Equals(PatternType.Nor)).ToList();
        }
        public IList<PatternOrderInfo> GetAllPatternInfosRam()
        {
            return PatternOrderInfoStorage.GetInfosByAllSlot().Where(x => x.PatternType.Equals(PatternType.Ram)).ToList();
        }

        public void UpdatePatternInfoCompiles(PatternOrderInfoCompile PatternOrderInfoCompile, int slotNo)
        {
            PatternOrderInfoCompileStorage.UpdateInfos(PatternOrderInfoCompile, slotNo);
        }

        public void SavePatternInfoCompiles()
        {
            PatternOrderInfoCompileStorage.SaveInfos(PatternInfoCompilePath);
        }

        public void ClearPatternInfoCompiles()
        {
            PatternOrderInfoCompileStorage.Clear();
        }

        public void LoadPatternInfoCompiles(int slotNo, IList<string> source)
        {
            PatternOrderInfoCompileStorage.LoadInfos(slotNo, PatternInfoCompilePath, source);
        }

        public PatternOrderInfoCompile GetPatternInfoCompiles(string patName, int slotNo)
        {
            return PatternOrderInfoCompileStorage.GetInfoByPatNameWithSlot(patName, slotNo);
        }

        internal void MapPatternOrderInfoCompileToPatternOrderInfoNor()
        {
            // Both shared caches are cleared here, including the NOR order cache that the RAM
            // mapping below fills.
            PatternStatusMatianer.PatternRecordLoadNorCache.Clear();
            PatternStatusMatianer.PatternOrderInfoNorCache.Clear();
            foreach ((var slotNo, _, var item) in PatternOrderInfoCompileStorage.GetAllInfoTuples())
            {
                // Each slot seen in the compiled data is registered in the load storage even when
                // it holds no NOR entries.
                PatternOrderInfoStorage.TryAdd(slotNo);

                if (item.PatternType == PatternType.Nor)
                {
                    PatternOrderInfo patternOrderInfo = PatternMapper.Mapper.Map<PatternOrderInfo>(item);
                    //装入 PatternOrderInfo
                    PatternOrderInfoStorage.UpdateInfos(patternOrderInfo, slotNo);
                }
            }
        }

        internal void MapPatternOrderInfoCompileToPatternOrderInfoRam()
        {
            foreach ((var slotNo, _, var item) in PatternOrderInfoCompileStorage.GetAllInfoTuples())
            {
                PatternOrderInfoStorage.TryAdd(slotNo);

                if (item.PatternType == PatternType.Ram)
                {
                    // Before a RAM entry overwrites the loaded entry of the same name and slot, an
                    // existing NOR entry is kept in the shared NOR cache. Only the last slot
                    // processed for a name stays there.
                    PatternOrderInfo norOrderInfo = PatternOrderInfoStorage.GetInfoByPatNameWithSlot(item.PatternName, slotNo);
                    PatternOrderInfo ramOrderInfo = PatternMapper.Mapper.Map<PatternOrderInfo>(item);
                    //更新 PatternStatusMatianer.PatternOrderInfoNorCache
                    if (norOrderInfo != null && norOrderInfo.PatternType == PatternType.Nor)
                    {
                        if (!PatternStatusMatianer.PatternOrderInfoNorCache.ContainsKey(norOrderInfo.PatternName))
                        {
                            PatternStatusMatianer.PatternOrderInfoNorCache.Add(norOrderInfo.PatternName, norOrderInfo);
                        }
                        else
                        {
                            PatternStatusMatianer.PatternOrderInfoNorCache[norOrderInfo.PatternName] = norOrderInfo;
                        }
                    }
                    //装入 PatternOrderInfo
                    PatternOrderInfoStorage.UpdateInfos(ramOrderInfo, slotNo);
                }
            }
        }

        public void UpdateCaptureInfos(CaptureInfo captureInfoInfo, int slotNo)
        {
            CaptureInfoInfoStorage.UpdateInfos(captureInfoInfo, slotNo);
        }

        public void SaveCaptureInfos()
        {
            CaptureInfoInfoStorage.SaveInfos(CaptureInfoPath);
        }

        public void ClearCaptureInfos()
        {
            CaptureInfoInfoStorage.Clear();
        }

        public void LoadCaptureInfos(int slotNo, IList<string> source)
        {
            CaptureInfoInfoStorage.LoadInfos(slotNo, CaptureInfoPath, source);
        }

        public CaptureInfo GetCaptureInfo(string patName, int slotNo)
        {
            return CaptureInfoInfoStorage.GetInfoByPatNameWithSlot(patName, slotNo);
        }

        /// <summary>
        /// 获取 Block 总数.
        /// </summary>
        /// <param name="flowCatalog"></param>
        public int GetNorOrderBlockSum(FlowCatalog flowCatalog)
        {
            // The three NOR totals count only non-dynamic compile records; the catalog argument is
            // not read.
            return PatternRecordCompileStorage.GetAllInfos().Where(x => !x.IsDynamic).Sum(x => x.BlockDeep);
        }

        public int GetNorOrderCount(FlowCatalog flowCatalog)
        {
            return PatternRecordCompileStorage.GetAllInfos().Where(x => !x.IsDynamic).Count();
        }

        public int GetNorOrderPatternDeepSum(FlowCatalog flowCatalog)
        {
            return PatternRecordCompileStorage.GetAllInfos().Where(x => !x.IsDynamic).Sum(x => x.PatternDeep);
        }

        public void UpdateTTRTrimInfos(TrimOrder TrimInfoInfo, int slotNo)
        {
            _ttrTrimInfoPatternInfoStorage.UpdateInfos(TrimInfoInfo, slotNo);
        }

        public void SaveTTRTrimInfosToJson()
        {
            _ttrTrimInfoPatternInfoStorage.SaveInfos(TTRTrimInfoJsonPath);
        }

        public void SaveRAMMemoryToBin(Dictionary<string, byte[]> dicRAMMemory)
        {
            // Each non-null buffer is written to its own binary file named by its key; null
            // entries are skipped.
            foreach (var item in dicRAMMemory)
            {
                if (item.Value != null)
                {
                    PatternInfoStorage<TrimOrder>.SaveToBin(TTRTrimInfoBinPath, item.Key, item.Value);
                }
            }
        }

        public void ClearTTRTrimInfos()
        {
            _ttrTrimInfoPatternInfoStorage.Clear();
        }

        public void LoadTTRTrimInfos(int slotNo)
        {

            _ttrTrimInfoPatternInfoStorage.LoadInfos(slotNo, TTRTrimInfoJsonPath);

        }

        public TrimOrder GetTTRTrimInfo(string patName, int slotNo)
        {
            return _ttrTrimInfoPatternInfoStorage.GetInfo(patName, slotNo);
        }
        /// <summary>
        /// 保存shmoo配置信息
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="shmooParameters"></param>
        public void SaveShmooInfoToJson(string fileName, ShmooParameters shmooParameters)
        {
            ShmooInfoStorage.SaveToJson(ShmooInfoJsonPath, fileName, shmooParameters);//保存shmoo信息
        }

        public ShmooParameters LoadShmooInfo(string fileName)
        {
            // The ".json" extension is added here, so callers pass the bare name used when saving.
            return ShmooInfoStorage.LoadFromJson<ShmooParameters>(Path.Combine(ShmooInfoJsonPath, fileName + ".json"));
        }

        public string[] GetShmooInfos()
        {
            // Returns full file paths, or an empty array when the shmoo folder does not exist.
            if (Directory.Exists(ShmooInfoJsonPath)) return Directory.GetFiles(ShmooInfoJsonPath);
            return new string[0];
        }
        /// <summary>
        /// A missing file is not an error; nothing is deleted.
        /// </summary>
        public void DeleteShmooInfo(string fileName)
        {
            string shmooPath = Path.Combine(ShmooInfoJsonPath, fileName + ".json");
            if (File.Exists(shmooPath))
            {
                File.Delete(shmooPath);
            }
        }
    }
}
