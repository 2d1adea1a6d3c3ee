/*
 * Groups a shmoo run's time text, STIL path, pattern name, settings and measured points; Setting
 * and Value start as empty objects, not null.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    internal class ShmooModel : IPatternNameProperty
    {
        #region ==Properties==
        public string Time { get; set; }
        public string StilPath { get; set; }
        public string PatternName { get; set; }
        public ShmooSetting Setting { get; set; } = new ShmooSetting();
        public IList<ShmooInfo> Value { get; set; } = new List<ShmooInfo>();
        #endregion
    }
}
