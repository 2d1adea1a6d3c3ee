/*
 * Event arguments carrying two page counts, loaded and total. The constructor's pageIndex is
 * stored unchanged as LoadPageCount.
 */
using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternDownProcessArgs : EventArgs
    {
        public int LoadPageCount { get; }

        public int AllPageCount { get; }

        public PatternDownProcessArgs(int pageIndex, int allPageCount)
        {
            LoadPageCount = pageIndex;
            AllPageCount = allPageCount;
        }
    }
}
