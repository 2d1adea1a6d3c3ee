/*
 * Describes one scheduler slot by Guid, name and index, and builds the default set of slots.
 * GetDefaultSchedulers creates DefaultSchedulerCount entries indexed from zero and names only the
 * one at MainFlowIndex. CopyFrom and UpdateFrom both copy all three fields, Guid included, so the
 * target takes on the source's identity.
 */
using Newtonsoft.Json;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using System.Collections.Generic;


namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// Scheduler基本信息
    /// </summary>
    [Storable]
    public sealed class SchedulerInfo : ICopiable<SchedulerInfo>
    {
        /// <summary>
        /// Must stay below DefaultSchedulerCount, or no default entry receives the MAINFLOW name.
        /// </summary>
        public const int MainFlowIndex = 5;
        public const int DefaultSchedulerCount = 13;

        /// <summary>
        ///Scheduler的Guid
        /// </summary>
        public System.Guid Guid { get; set; }

        /// <summary>
        ///Scheduler的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///Scheduler的索引
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        ///Scheduler的初始化函数
        /// </summary>
        public SchedulerInfo()
        {
            Guid = System.Guid.NewGuid();
        }

        /// <summary>
        ///Scheduler的Clone函数
        /// </summary>
        public SchedulerInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        private void UpdatePayloadFieldsFrom(SchedulerInfo source)
        {
            Guid = source.Guid;
            Name = source.Name;
            Index = source.Index;
        }

        public void CopyFrom(SchedulerInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(SchedulerInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        /// <summary>
        ///得到默认Scheduler列表
        /// </summary>
        public static System.Collections.Generic.List<SchedulerInfo> GetDefaultSchedulers()
        {
            var result = new System.Collections.Generic.List<SchedulerInfo>();
            for (var i = 0; i < DefaultSchedulerCount; i++)
            {
                // Example: with 13 entries, indexes 0 to 12 are built and only index 5 is named
                // MAINFLOW. The rest get empty names, yet each still gets its own Guid from the
                // constructor.
                result.Add(new SchedulerInfo { Index = i, Name = i == MainFlowIndex ? "MAINFLOW" : string.Empty,
                    
                });
            }

            return result;
        }

        /// <summary>
        ///Scheduler的ToString函数
        /// </summary>
        public override string ToString()
        {
            return "Scheduler: " + Name;
        }
    }
}
