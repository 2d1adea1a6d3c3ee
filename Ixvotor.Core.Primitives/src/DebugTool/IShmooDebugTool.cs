/*
 * Extends the debug-tool contract with shmoo queries: value checks per ShmooMode, parameter limits
 * returned through out arguments, site lookup, configuration lookup by key, and resets of shmoo
 * and flow DC level state.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Shmoo;

namespace Ixvotor.Core.Primitives.DebugTool
{
    public interface IShmooDebugTool:IDebugTool
    {
        /// <summary>
        /// DPSName defaults to null, so callers may omit it.
        /// </summary>
        List<bool> CheckShmooParaValues(ShmooMode shmooMode, List<double> listValues,string DPSName = null);
     
        bool DebugDriverDataReturn(string actimingName, YType yType, double beginValue, double endValue);
        
        string FindFunctionName(MyFunctionType myFunctionType);
        
        string GetDebugToolConfigValue(string key);
        
        void GetDebugToolParaLimit(ShmooMode shmooMode, out double min, out double max);
       
        int[] GetSite();
        
        void ShmooReset();
       
        void SetPreviousFlowDCLevel();
    }
}
