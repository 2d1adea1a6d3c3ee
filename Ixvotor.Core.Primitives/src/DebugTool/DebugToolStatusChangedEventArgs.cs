/*
 * Event data that reports whether a debug tool is running, together with the launcher instance the
 * raiser passes in; both values are fixed at construction.
 */
using System;

namespace Ixvotor.Core.Primitives.DebugTool
{
    public class DebugToolStatusChangedEventArgs : EventArgs
    {
        public DebugToolLauncher Launcher { get; }

        /// <summary>
        /// DebugTool运行状态
        /// </summary>
        public bool IsRunning { get; }

        /// <summary>
        /// DebugTool状态类
        /// </summary>
        /// <param name="isRunning">是否运行</param>
        /// <param name="launcher">Launcher指针</param>
        public DebugToolStatusChangedEventArgs(bool isRunning, DebugToolLauncher launcher)
        {
            IsRunning = isRunning;
            Launcher = launcher;
        }
    }
}
