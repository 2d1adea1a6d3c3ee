/*
 * Gathers the pattern state of one flow: the flow context and catalog, a repository whose storages
 * are exposed as properties, per-slot and per-K7 direction tables, and helper domains built in the
 * constructor. A background pass prehandles every catalog pattern. It reuses cached index data
 * when the file's write time matches and saves fresh data otherwise. A static lock and cancel
 * flag, shared by all instances, let StopAutoPrehandlePattern end that pass and wait for it.
 * Direction tables start from defaults, are overlaid with saved ones, and can be saved back as one
 * list. The remaining methods turn the catalog's PatternInfo list into string rows, and the
 * overloads key those rows by 1-based row numbers.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// 用于Pattern交换的上下文环境
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class PatternContext
    {
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The prehandle task holds this lock for its whole pass. StopAutoPrehandlePattern takes it
        /// only to wait for that pass to end.
        /// </summary>
        static object LockObj = new object();
        /// <summary>
        /// Static, so stopping from any instance cancels a pass started by another. The running
        /// pass checks it once per pattern.
        /// </summary>
        static bool CancelPrehandleTask = false;
        public const string str00 = "0000000000000000";
        public const string strFF = "FFFFFFFFFFFFFFFF";
        public bool PatternResourceLoaded { get; set; } = true;
        public string NowPatternName { get; set; } = "";
        /// <summary>
        /// 32 separate empty lists, one per array index.
        /// </summary>
        public List<PatternCrcContext>[] ListPatternCrcContext = new List<PatternCrcContext>[] {
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
            new List<PatternCrcContext>(),
        };
        public List<List<byte>> trimBytes = new List<List<byte>>();
        /// <summary>
        /// 运行环境
        /// </summary>
        public IFlowContext FlowContext { get; }

        /// <summary>
        /// Pattern文件heads状态匹配器
        /// </summary>
        public PatternStatusMatianer PatternStatusMatianer { get; }


        /// <summary>
        /// 回填域
        /// </summary>
        public BackFillingDomain BackFillingDomain { get; }

        /// <summary>
        /// 所有Vidfile的顺序，格式为 {Slot}{Strobe}.pat
        /// </summary>
        public InfoStorageWithSlotPerName<PatternOrderInfo> DicPatternOrders
        {
            // This and the following storage properties keep no state of their own. Each read
            // returns the repository's storage object at that moment.
            get
            {
                return PatternStorageService.PatternOrderInfoStorage;
            }
        }

        public Ixvotor.Core.Model.InfoStorageWithSlotPerName<CaptureInfo> DicCaptureInfo
        {
            get
            {
                return PatternStorageService.CaptureInfoInfoStorage;
            }
        }

        public Ixvotor.Core.Model.InfoStorageWithSlotPerName<TrimOrder> TrimInfos
        {
            get
            {
                return PatternStorageService.TrimInfoInfoStorage;
            }
        }

        public Ixvotor.Core.Model.InfoStorageWithSlotPerName<PatternOrderInfoCompile> DicPatternOrdersCompile
        {
            get
            {
                return PatternStorageService.PatternOrderInfoCompileStorage;
            }
        }

        public Ixvotor.Core.Model.InfoStorageWithSlotPerName<TrimOrderCompile> TrimInfosCompile
        {
            get
            {
                return PatternStorageService.TrimOrderCompileStorage;
            }
        }

        

        /// <summary>
        /// AC Page表信息
        /// </summary>
        public List<ACPageInfo> ACPages { get; }

        /// <summary>
        /// Pattern 数据服务
        /// </summary>
        public PatternInfoRepository PatternStorageService { get; }


        public FlowCatalog FlowCatalog { get; }



        /// <summary>
        /// Indexed as [slot][K7 index]. It is null until InitalEmptyK7Table or LoadAllDirection
        /// runs.
        /// </summary>
        public ConcurrentDictionary<string, int>[][] DicK7DirectionTable;


        /// <summary>
        /// 初始化Pattern Graph, 数据以及K7表格对应的关系。
        /// 运行环境。
        /// </summary>
        /// <param name="flowContext">运行环境。</param>
        public PatternContext(IFlowContext flowContext)
        {
            FlowContext = flowContext;
            FlowCatalog = flowContext.FlowCatalog;
            ACPages = new List<ACPageInfo>();
            // The repository is created before BackFillingDomain receives this, so it is already
            // set whenever that domain reaches it through the context.
            PatternStorageService = new PatternInfoRepository();
            BackFillingDomain = new BackFillingDomain(this);
            PatternFileCheckDomain = new Service.Pattern.PatternFileCheckDomain(FlowContext);
            PatternStatusMatianer = new Service.Pattern.PatternStatusMatianer(FlowContext);
        }

        /// <summary>
        /// 开始自动预处理pattern文件
        /// </summary>
        public void StartAutoPrehandlePattern()
        {
            // Reset before starting, so a Start right after a Stop runs a full new pass instead of
            // ending at once.
            CancelPrehandleTask = false;
            Task.Run(() =>
            {
                // Serializes passes: a second Start waits for the running pass to finish and then
                // scans all patterns again.
                lock (LockObj)
                {
                    try
                    {
                        // 自动预处理Pattern文件
                        foreach (var pat in FlowContext.FlowCatalog.GetAll<PatternInfo>())
                        {
                            // The workspace is set before the cancel check, so a cancelled pass
                            // still updates the pattern it stops on.
                            pat.SetWorkSpace(FlowContext.FlowCatalog.GetObject<string>("WORKING_FOLDER"));
                            if (CancelPrehandleTask) return;
                            var indexData = PatternStorageService.LoadPatternPreHandleInfo(pat.PatternName);
                            // The file is processed again when there is no cached data, or when
                            // the cached write time differs from the file's. That work goes
                            // through FlowContext.PatternContext, not directly through this
                            // instance.
                            if (indexData == null)
                            {
                                indexData = FlowContext.PatternContext.PatternFileCheckDomain.GetOrignList(pat, true);
                            }
                            else
                            {
                                var fileInfo = new FileInfo(pat.Path);
                                if (fileInfo.LastWriteTime != indexData.LastWriteTime)
                                {
                                    indexData = FlowContext.PatternContext.PatternFileCheckDomain.GetOrignList(pat, true);
                                }
                            }
                            // A processed file is cached with its write time, and its cycle index
                            // saved, for the next start.
                            var lastWriteTime = new FileInfo(pat.Path).LastWriteTime;
                            // Only data whose stamp does not match the file is restamped and
                            // saved, together with the cycle index. Cached data that passed the
                            // check above is not written again.
                            if (indexData.LastWriteTime != lastWriteTime)
                            {
                                indexData.LastWriteTime = lastWriteTime;
                                PatternStorageService.SavePatternPreHandleInfo(indexData);
                                PatternStorageService.SavePatternCycleIndex();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception ends the whole pass and is logged only at Debug level, so
                        // later patterns stay unprocessed until the next Start.
                        logger.Debug(ex);
                    }
                }
            });
        }

        /// <summary>
        /// 停止读取pattern 文件头部信息28等
        /// </summary>
        public void StopAutoPrehandlePattern()
        {
            // The flag is set first. Entering the empty lock then blocks until a running pass
            // returns, which it does at its next per-pattern check. With no pass running, the lock
            // is taken and released at once.
            CancelPrehandleTask = true;
            lock (LockObj)
            { 
                    
            }
        }

        /// <summary>
        /// 初始化空白K7 table（将不会进行任何Pre-Load操作。）
        /// </summary>
        public void InitalEmptyK7Table()
        {
            // Both dimensions are 16. MAX_K7_COUNT must not exceed 16, or the fill loop below
            // indexes past the inner array.
            var K7Count = 16;
            DicK7DirectionTable = new ConcurrentDictionary<string, int>[16][];
            for (int i = 0; i < 16; i++)
            {
                DicK7DirectionTable[i] = new ConcurrentDictionary<string, int>[K7Count];
            }

            // Only K7 indices below MAX_K7_COUNT get a default table; with a count of 4, indices 4
            // to 15 stay null for every slot.
            for (int k7Index = 0; k7Index < FlowContext.FlowConfiguration.MAX_K7_COUNT; k7Index++)
            {
                for (int slotIndex = 0; slotIndex < 16; slotIndex++)
                {
                    this.DicK7DirectionTable[slotIndex][k7Index] = PatternDirectionDomain.CreateDefaultK7DirectionTable();
                }
            }
        }

        /// <summary>
        /// 保存所有Direction
        /// </summary>
        public void SaveAllDirection()
        {
            try
            {
                // Builds one entry per K7 and slot, so a MAX_K7_COUNT of 4 gives 64 entries. The
                // K7 index is cast straight to K7Type, and the tables must already be built.
                List<Direction> dir = new List<Direction>();
                for (int k7id = 0; k7id <= FlowContext.FlowConfiguration.MAX_K7_COUNT - 1; k7id++)//简化K7个数
                {
                    for (int slotId = 0; slotId <= 16 - 1; slotId++)//simplify for K7's count
                    {
                        var d = new Direction();
                        d.SlotNo = slotId;
                        d.K7Type = (K7Type)k7id;
                        d.Table = DicK7DirectionTable[slotId][k7id];
                        dir.Add(d);
                    }
                }
                // All entries are written as one list named DirectionAll under the repository's
                // direction path.
                InfoStorageWithNamePerName<PatternOrderInfo>.SaveToJson(this.PatternStorageService.DirectionPath, "DirectionAll", dir);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// 加载所有Direction
        /// note: 需要先加载Trim，才会进行配置操作。
        /// 在无Direction初始化的情况下 FlowConfiguration 已经加载。
        /// </summary>
        public void LoadAllDirection()
        {
            try
            {
                var dirs = InfoStorageWithNamePerName<PatternOrderInfo>.LoadFromJson<List<Direction>>(this.PatternStorageService.DirectionPath, "DirectionAll");
                // With no saved directions, every catalog pattern is flagged for a forced compile,
                // and the tables below keep their defaults.
                if (dirs == null)
                {
                    FlowContext.FlowCatalog.GetEnumerable<PatternInfo>().ForAll(x => x.NeedForceCompile = true);
                }
                // Rebuilding first means any slot and K7 pair missing from the saved list gets a
                // default table rather than whatever was there before.
                this.InitalEmptyK7Table();
                for (int k7Index = 0; k7Index < FlowContext.FlowConfiguration.MAX_K7_COUNT; k7Index++)
                {
                    for (int slotIndex = 0; slotIndex < 16; slotIndex++)
                    {
                        // Saved entries whose slot or K7 falls outside the loop ranges are never
                        // matched. Among duplicates, the first one wins.
                        var item = dirs?.FirstOrDefault(x => x.SlotNo == slotIndex && (int)x.K7Type == k7Index);
                        if (item != null)
                        {
                            DicK7DirectionTable[slotIndex][k7Index] = item.Table;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// 获取Flow中的PatternPath(存在于本地或者工作空间里面的文件)
        /// </summary>
        /// <param name="pathName">Flow中PatternBase节点下的名称</param>
        /// <returns>Flow中PatternListBase节点下的Path值</returns>
        public string GetFlowPatternPath(string pathName)
        {
            // Linear search by exact name: the first match wins, and null is returned when nothing
            // matches.
            var PatternListNames = FlowCatalog.GetAll<PatternInfo>();

            for (int i = 0; i < PatternListNames.Count; i++)
            {
                if (PatternListNames[i].PatternName == pathName)
                {
                    return PatternListNames[i].Path;
                }
            }

            return null;
        }

        public string[][] GetCompilePatternData()
        {

            var PatternList = FlowCatalog.GetAll<PatternInfo>();
            // Each row holds five cells: name, path, PrepareDown, CompressTime and
            // NeedForceCompile, with the booleans written as True or False.
            string[][] Items = new string[PatternList.Count][];
            for (int i = 0; i < PatternList.Count; i++)
            {
                List<string> cells = new List<string>();
                cells.Add(PatternList[i].PatternName);
                cells.Add(PatternList[i].Path);
                cells.Add(PatternList[i].PrepareDown.ToString());
                cells.Add(PatternList[i].CompressTime);
                cells.Add(PatternList[i].NeedForceCompile.ToString());
                Items[i] = cells.ToArray();
            }

            return Items;
        }

        public string[] GetPatternNames()
        {
            // Names only the patterns with PrepareDown set, in catalog order.
            var PatternList = FlowCatalog.GetAll<PatternInfo>().Where(x=>x.PrepareDown);

            return PatternList.Select(x=>x.PatternName).ToArray();
        }

        public string[][] GetLoadPatternData()
        {
            var PatternList = FlowCatalog.GetAll<PatternInfo>();

            string[][] Items = new string[PatternList.Count][];

            for (int i = 0; i < PatternList.Count; i++)
            {
                // Seven cells are allocated, but only name, IsDown and DownTime are filled; cells
                // 3 to 6 stay null.
                string[] cells = new string[7];
                cells[0] = PatternList[i].PatternName;
                cells[1] = PatternList[i].IsDown.ToString();
                cells[2] = PatternList[i].DownTime.ToString();
                Items[i] = cells;
            }


            return Items;
        }



        public Dictionary<int, string[]> GetCompilePatternData(List<int> rowIndexs)
        {
            if (rowIndexs == null)
            {
                return null;
            }
            Dictionary<int, string[]> Items = new Dictionary<int, string[]>();
            var PatternList = FlowCatalog.GetAll<PatternInfo>();

            foreach (var index in rowIndexs)
            {
                // Row numbers are 1-based: index 1 maps to the first pattern. Numbers outside
                // 1..Count are skipped without error, but a repeated number makes Dictionary.Add
                // throw.
                var i = index - 1;
                if (i >= 0 && i <= PatternList.Count - 1)
                {
                    List<string> cells = new List<string>();
                    cells.Add(PatternList[i].PatternName);
                    cells.Add(PatternList[i].Path);
                    cells.Add(PatternList[i].PrepareDown.ToString());
                    cells.Add(PatternList[i].CompressTime);
                    cells.Add(PatternList[i].NeedForceCompile.ToString());
                    Items.Add(index, cells.ToArray());
                }

            }

            return Items;
        }

        public Dictionary<int, string[]> GetLoadPatternData(List<int> rowIndexs)
        {
            if (rowIndexs == null)
            {
                return null;
            }
            Dictionary<int, string[]> Items = new Dictionary<int, string[]>();
            var PatternList = FlowCatalog.GetAll<PatternInfo>();

            foreach (var index in rowIndexs)
            {
                // Uses the same 1-based mapping as the compile overload; asking for rows 2 and 9
                // with five patterns returns only key 2.
                var i = index - 1;
                if (i >= 0 && i <= PatternList.Count - 1)
                {
                    // The layout differs from the parameterless overload: name, StartIndex,
                    // EndIndex, DeepCount, an unset cell 4, then IsDown and DownTime.
                    string[] cells = new string[7];
                    cells[0] = PatternList[i].PatternName;
                    cells[1] = PatternList[i].StartIndex.ToString();
                    cells[2] = PatternList[i].EndIndex.ToString();
                    cells[3] = PatternList[i].DeepCount.ToString();
                    cells[5] = PatternList[i].IsDown.ToString();
                    cells[6] = PatternList[i].DownTime;

                    Items.Add(index, cells);
                }
            }

            return Items;
        }

        public bool IsCompiled()
        {
            var PatternList = FlowCatalog.GetAll<PatternInfo>();
            for (int i = 0; i < PatternList.Count; i++)
            {
                // A pattern counts as done when it is either prepared or marked. An empty catalog
                // returns true.
                if (PatternList[i].PrepareDown == false && PatternList[i].IsMarked == false)
                {
                    return false;
                }
            }

            return true;
        }



        public void ForceSetPatternFilePath()
        {
            foreach (var x in FlowCatalog.GetAll<PatternInfo>())
            {
                // Keeps only the old extension and replaces folder and name by plain
                // concatenation, so the folder text needs a trailing separator. With folder pat/,
                // name P1 and old path old/abc.pat the result is pat/P1.pat; with no extension it
                // is pat/P1.
                if (!string.IsNullOrEmpty(Path.GetExtension(x.Path)))
                    x.Path = PatternStorageService.GetPatternFilePath() + x.PatternName + Path.GetExtension(x.Path);
                else
                    x.Path = PatternStorageService.GetPatternFilePath() + x.PatternName;
            }
        }

        public void AddPatternMessage(PatternInfo pattern)
        {
            // Adds the pattern to the shared FlowCatalog, which the listing methods above read
            // from.
            FlowCatalog.Add(pattern);
        }

        /// <summary>
        /// 更新类型标记文件
        /// </summary>
        public void UpdatePatternMarkedInfo()
        {
            PatternStorageService.UpdatePatternMarkedInfo(FlowCatalog);
        }

        /// <summary>
        /// Pattern文件检查
        /// </summary>
        public PatternFileCheckDomain PatternFileCheckDomain { get; }

        public bool IsCheckTrimUpdate { get; set; }

        public DebugLoadingPattern DebugLoadingPattern = new DebugLoadingPattern();
    }
}
