/*
 * For every pattern in the flow catalog and every slot, checks whether compiled output exists for
 * each K7 index, records a per-slot compiled status on the pattern, and collects the patterns that
 * still need compiling. BackFilling drives the work: it refreshes marked info and directions, then
 * for each slot loads stored infos and runs three helpers per pattern in order: count the K7
 * outputs present, set the status, and record the pattern if incomplete. The resulting list is
 * kept in a field and returned by GetPatternsNeedComplie until the next run. Errors inside the
 * scan are caught and returned as message text, and an empty string means success.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using NLog;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class BackFillingDomain
    {
        FlowCatalog _FlowCatalog { get; }
        PatternInfoRepository PatternStorageService { get; }
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This list is replaced only when a run completes. If the scan throws, the list from the
        /// previous run stays in place.
        /// </summary>
        private readonly List<PatternInfo> _needCompilePatternInfos = new List<PatternInfo>();

        private PatternContext _patternContext { get; }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="patternContext"></param>
        public BackFillingDomain(PatternContext patternContext)
        {
            _patternContext = patternContext;
            _FlowCatalog = patternContext.FlowCatalog;
            PatternStorageService = patternContext.PatternStorageService;
        }

        /// <summary>
        /// 填充编译后的Pattern信息
        /// </summary>
        /// <returns></returns>
        public string BackFilling()
        {
            // These two calls sit outside the try, so their exceptions propagate instead of being
            // returned as hint text.
            PatternStorageService.UpdatePatternMarkedInfo(_FlowCatalog);
            _patternContext.LoadAllDirection();
            string hintInfo = String.Empty;
            try
            {
                var listPatternMessageBases = _FlowCatalog.GetAll<PatternInfo>();
                FlowConfiguration configuration = _FlowCatalog.Configuration;
                // The number of K7 indexes each pattern must have compiled output for on every
                // slot.
                int k7Count = configuration.MAX_K7_COUNT;
                List<PatternInfo> listNoExist = new List<PatternInfo>();
                List<int> slotNos = _FlowCatalog.GetAll<Model.ChannelMap.SlotInfo>().Select(t => t.No).ToList();
                foreach (var slotNo in slotNos)
                {
                    // Stored infos are loaded per slot before the checks, so the lookups below see
                    // that slot's data.
                    PatternStorageService.LoadInfos(_FlowCatalog, slotNo);
                    for (int fileCount = 0; fileCount < listPatternMessageBases.Count; fileCount++)
                    {
                        //根据定义的 K7 数量 判断是否文件存在 必须全部的 K7编译文件都存在
                        int existPatternInfoCount = FillPatternInfosWithAllK7(listPatternMessageBases, fileCount, slotNo, k7Count);
                        //设置运行时的编译状态
                        SetRunTimeCompliedStatus(existPatternInfoCount, listPatternMessageBases, fileCount, slotNo, k7Count);
                        //将确少的文件添加到列表
                        AddNotCompliedPatternInfos(existPatternInfoCount, listNoExist, listPatternMessageBases, fileCount, k7Count);
                    }
                }
                //过滤从其它Flow加入列表的文件
                listNoExist = listNoExist.Where(x => !x.IsMarked).ToList();
                // Clear and then AddRange keep the same list instance, which
                // GetPatternsNeedComplie hands out.
                _needCompilePatternInfos.Clear();
                _needCompilePatternInfos.AddRange(listNoExist);

            }
            catch (Exception exc)
            {
                // Only the message is kept; the exception itself is not logged here.
                hintInfo = exc.Message;
            }

            return hintInfo;
        }

        /// <summary>
        /// Patterns found by the last BackFilling run to lack compiled K7 files, excluding marked ones.
        /// </summary>
        public List<PatternInfo> GetPatternsNeedComplie()
        {
            // Returns the live field, so a caller's reference reflects later BackFilling runs.
            return _needCompilePatternInfos;
        }

        /// <summary>
        /// 添加未编译的Pattern
        /// </summary>
        /// <param name="existPatternInfoCount"></param>
        /// <param name="listNoExist"></param>
        /// <param name="patternInfos"></param>
        /// <param name="fileCount"></param>
        /// <param name="k7Count"></param>
        static void AddNotCompliedPatternInfos(int existPatternInfoCount, List<PatternInfo> listNoExist, List<PatternInfo> patternInfos, int fileCount, int k7Count)
        {
            // A pattern is listed if it is incomplete on any slot, and only once by name. With
            // k7Count 2, a count of 2 on slot 1 and 1 on slot 2 adds it during the slot 2 pass.
            if (existPatternInfoCount != k7Count && listNoExist.All(x => x.PatternName != patternInfos[fileCount].PatternName))
            {
                listNoExist.Add(patternInfos[fileCount]);
            }
        }

        /// <summary>
        /// 设置编译的状态
        /// </summary>
        /// <param name="existPatternInfoCount"></param>
        /// <param name="listPatternMessageBases"></param>
        /// <param name="fileCount"></param>
        /// <param name="slotNo"></param>
        /// <param name="k7Count"></param>
        void SetRunTimeCompliedStatus(int existPatternInfoCount, List<PatternInfo> listPatternMessageBases, int fileCount, int slotNo, int k7Count)
        {
            // A slot is marked compiled only when all K7 outputs exist and PrepareDown is set.
            // Every other case marks it not compiled.
            if (existPatternInfoCount == k7Count)
            {
                if (listPatternMessageBases[fileCount].PrepareDown)
                {
                    listPatternMessageBases[fileCount].SetPatternCompliedStatus(slotNo);
                }
                else
                {
                    listPatternMessageBases[fileCount].SetPatternNotCompliedStatus(slotNo);
                }
            }
            else
            {
                listPatternMessageBases[fileCount].SetPatternNotCompliedStatus(slotNo);
            }
        }

        /// <summary>
        /// 填充
        /// </summary>
        /// <param name="listPatternMessageBases"></param>
        /// <param name="fileCount"></param>
        /// <param name="slotNo"></param>
        /// <param name="k7Count"></param>
        /// <returns></returns>
        int FillPatternInfosWithAllK7(List<PatternInfo> listPatternMessageBases, int fileCount, int slotNo, int k7Count)
        {
            bool returnValue;
            int existPatternInfoCount = 0;
            // Counts the K7 indexes whose output is present. A static pattern needs both the order
            // info and the .bin file, while a dynamic pattern needs order info plus trim info and
            // no file.
            for (int k7Index = 0; k7Index < k7Count; k7Index++)
            {
                returnValue = true;
                // The path is the pattern's temp directory plus name, "_K7", the K7Type name for
                // the index, "_" and the slot, ending in ".bin".
                var patternFile = $@"{_patternContext.PatternStorageService.GetPatternTempPath(listPatternMessageBases[fileCount].PatternName)}{listPatternMessageBases[fileCount].PatternName}_K7{(K7Type)k7Index}_{slotNo}.bin";
                if (!listPatternMessageBases[fileCount].IsDynamic)
                {
                    // The order-info check runs first, so its lookups and logging happen even when
                    // the file is missing.
                    returnValue = BackFillingPatternOrderInfo(listPatternMessageBases[fileCount], slotNo, k7Index)
                        && File.Exists(patternFile);
                }
                else
                {
                    returnValue = BackFillingPatternOrderInfo(listPatternMessageBases[fileCount], slotNo, k7Index);
                }

                if (returnValue)
                {
                    existPatternInfoCount++;
                }
            }

            return existPatternInfoCount;
        }

        /// <summary>
        /// 背回
        /// </summary>
        /// <param name="patterninfo"></param>
        /// <param name="slotNo"></param>
        /// <param name="k7Index"></param>
        /// <returns></returns>
        bool BackFillingPatternOrderInfo(PatternInfo patterninfo, int slotNo, int k7Index)
        {
            bool returnValue = false;
            // This key uses the same name format as the .bin file, without directory or extension.
            var patternNameKey = $@"{patterninfo.PatternName}_K7{(K7Type)k7Index}_{slotNo}";

            PatternOrderInfoCompile patternOrderInfo = PatternStorageService.GetPatternInfoCompiles(patternNameKey, slotNo);
            if (patternOrderInfo != null)
            {
                // The capture lookup only logs and does not affect the result.
                BackFillingCaptureInfo(patternNameKey, slotNo);
                returnValue = true;
                if (patterninfo.IsDynamic)
                {
                    // Dynamic patterns also require compiled trim info, which can turn the result
                    // back to false.
                    returnValue = BackFillingTrimInfo(patternNameKey, slotNo);
                }
                if (_logger.IsDebugEnabled)
                    _logger.Debug($@"Slot:{slotNo} PatternOrderInfo_PatternName:{patternNameKey} PatternType:{patternOrderInfo.PatternType} isExist:{returnValue}");
            }

            return returnValue;
        }

        /// <summary>
        /// 背回
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="slotNo"></param>
        /// <returns></returns>
        bool BackFillingTrimInfo(string patternName, int slotNo)
        {
            bool returnValue = false;

            // Slots are numbered from 1 while the per-slot arrays start at 0, hence slotNo - 1.
            if (_patternContext.TrimInfosCompile[slotNo - 1][patternName] != null)
            {
                returnValue = true;
                _logger.Debug($@"Slot:{slotNo} TrimInfo_PatternName:{patternName} isExist:{returnValue}");
            }

            return returnValue;
        }

        /// <summary>
        /// 背回
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="slotNo"></param>
        /// <returns></returns>
        void BackFillingCaptureInfo(string patternName, int slotNo)
        {
            // The capture entry is read only for logging GrabDeep; the same 1-based slot indexing
            // applies.
            var captureInfo = _patternContext.DicCaptureInfo[slotNo - 1][patternName];
            if (captureInfo != null)
            {
                _logger.Debug($@"Slot:{slotNo} CaptureInfo_PatternName:{patternName} GrabDeep:{captureInfo.GrabDeep}");
            }
        }

    }
}
