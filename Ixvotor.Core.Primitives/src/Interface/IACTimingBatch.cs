/*
 * Declares a fluent AC timing batch: each setter returns the batch so calls can chain, and the
 * inherited Execute applies the collected values.
 */
using System;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Interface
{
    
    public interface IACTimingBatch : IBatch<IACTimingBatch>
    {
       

        IACTimingBatch SetCompareMode(CompareMode mode);
        

        IACTimingBatch SetDriveData(float value);
       
        IACTimingBatch SetDriveOn(float value);
        
        IACTimingBatch SetDriveReturn(float value);

        IACTimingBatch SetFormat(Model.ACTiming.FmtMode mode);
      
        /// <summary>
        /// Marked Obsolete without the error flag, so uses still compile with only a warning;
        /// SetClose below is the same.
        /// </summary>
        [Obsolete("Use SetStrobeEdge instead")]
        IACTimingBatch SetOpen(float open);
        
        [Obsolete("Use SetStrobeEdge instead")]
        IACTimingBatch SetClose(float close);

        IACTimingBatch SetStrobeEdge(float value);


        IACTimingBatch SetPeriod(double period);
      
        IACTimingBatch SetPin(params string[] pins);
    }
}
