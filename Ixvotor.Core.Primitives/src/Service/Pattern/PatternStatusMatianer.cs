/*
 * Rebuilds the pattern load lists in the storage service from compiled pattern records, with one
 * call for static (Nor) records and one for dynamic (Ram) ones. Each call clears its side of the
 * load info and keeps only records whose name matches a catalog pattern directly or as a _Child_
 * of it. It then assigns PatternIndex values and maps the compiled order info across.
 * PipeToLoadRam reads the Nor records already stored to choose its indices, so its result depends
 * on whether PipeToLoadNor has run.
 */
namespace Ixvotor.Core.Primitives.Service.Pattern
{
    using NLog;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Ixvotor.Core.Globalization;
    using Ixvotor.Core.Model;
    using Ixvotor.Core.Model.Pattern;

    public class PatternStatusMatianer
    {
        /// <summary>
        /// Nor PatternOrderInfo缓存
        /// </summary>
        public static Dictionary<string, PatternOrderInfo> PatternOrderInfoNorCache;

        /// <summary>
        /// Also static and shared across all instances.
        /// </summary>
        public static List<PatternRecordLoad> PatternRecordLoadNorCache;

        private IFlowContext _flowContext;

        static PatternStatusMatianer()
        {
            PatternRecordLoadNorCache = new List<PatternRecordLoad>();
            PatternOrderInfoNorCache = new Dictionary<string, PatternOrderInfo>();
        }

        public PatternStatusMatianer(IFlowContext flowContext)
        {
            this._flowContext = flowContext;
        }

        /// <summary>
        /// Throws before touching storage if any record is dynamic, so a mixed list leaves the
        /// previous Nor load info in place.
        /// </summary>
        public void PipeToLoadNor(List<PatternRecordCompile> sourceNor)
        {
            if (sourceNor.Any(x => x.IsDynamic))
            {
                throw new Exception("只可获取Nor Pattern");
            }
            int patternIndex = 0;
            /************清空Nor下载信息************/
            this._flowContext.PatternContext.PatternStorageService.ClearLoadInfoNor();
            foreach (var item in sourceNor)
            {
                // A record matches a catalog pattern by exact name or by a name of the form
                // <catalog name>_Child_…. Unmatched records are skipped without using an index.
                if (this._flowContext.FlowCatalog.GetEnumerable<PatternInfo>().Any(x => x.PatternName == item.PatternName || item.PatternName.StartsWith(x.PatternName + "_Child_")))
                {
                    // Indices are 1-based and consecutive in list order: for A, an unmatched X,
                    // then A_Child_1, they are 1 and 2.
                    patternIndex++;
                    PatternRecordLoad record = PatternMapper.Mapper.Map<PatternRecordLoad>(item);
                    record.PatternIndex = patternIndex;
                    this._flowContext.PatternContext.PatternStorageService.AddNewPatternRecord(record);
                }
            }

            this._flowContext.PatternContext.PatternStorageService.MapPatternOrderInfoCompileToPatternOrderInfoNor();
        }

        public void PipeToLoadRam(List<PatternRecordCompile> sourceRam)
        {
            // Mirrors the Nor check: any static record rejects the whole list before storage
            // changes.
            if (sourceRam.Any(x => !x.IsDynamic))
            {
                throw new Exception("只可获取Ram Pattern");
            }
            int patternIndex = 0;
            // Numbering continues after the highest stored Nor index. With Nor indices 1 to 5 the
            // first new Ram pattern gets 6; with no Nor records it gets 1.
            if (_flowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Where(x => !x.IsDynamic).Any())
            {
                patternIndex = _flowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Where(x => !x.IsDynamic).Max(x => x.PatternIndex);
            }
            /************清空Ram下载信息************/
            this._flowContext.PatternContext.PatternStorageService.ClearLoadInfoRam();
            foreach (var item in sourceRam)
            {
                if (this._flowContext.FlowCatalog.GetEnumerable<PatternInfo>().Any(x => x.PatternName == item.PatternName || item.PatternName.StartsWith(x.PatternName + "_Child_")))
                {
                    var patternInfo = this._flowContext.FlowCatalog.GetByName<PatternInfo>(item.PatternName);
                    var exitPattern = this._flowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Where(x => !x.IsDynamic).FirstOrDefault(x => x.PatternName == item.PatternName);
                    // A name that resolves to a static catalog pattern raises error _10135, even
                    // though the compiled record itself is dynamic.
                    if (null != patternInfo && !patternInfo.IsDynamic)
                    {
                        throw new IxvotorException(Level.Error, Module.Pattern, "_10135", null, patternInfo.PatternName);
                    }
                    PatternRecordLoad record = PatternMapper.Mapper.Map<PatternRecordLoad>(item);
                    // A Ram pattern that shares its name with a stored Nor record reuses that
                    // record's index instead of taking a new one.
                    if (null != exitPattern)
                    {
                        record.PatternIndex = exitPattern.PatternIndex;
                    }
                    else
                    {
                        patternIndex++;
                        record.PatternIndex = patternIndex;
                    }
                    this._flowContext.PatternContext.PatternStorageService.AddNewPatternRecord(record);
                }
            }
            _flowContext.PatternContext.PatternStorageService.MapPatternOrderInfoCompileToPatternOrderInfoRam();
            // Trim orders are mapped only on the Ram path.
            _flowContext.PatternContext.PatternStorageService.MapTrimOrderCompileToTrimOrder();
        }
    }
}
