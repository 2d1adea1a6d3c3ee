/*
 * Stops a flow run at a named point by throwing a BreakpointException whose message carries that
 * name.
 */
using Ixvotor.Core.Primitives.Exceptions;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    /// <summary>
    /// 添加断点.
    /// </summary>
    public static class Breakpoint
    {
        public static void AddBreakPoint(string breakpointName)
        {
            throw new BreakpointException("Arrive Breakpoint:" + breakpointName + "\n");
        }
    }
}
