/*
 * Gives an IDownPatternNorDomain whose members all do nothing. Each void method returns at once,
 * and the two list-returning methods hand back a new empty list, so callers see no orders and no
 * sent page data.
 */
using System.Collections.Generic;
using System.Threading;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.DownPatternNorDomainImpl
{

    [DocBrowsable(DocBrowsableState.Never)]
    public class DownPatternNorDomainForNone : PatternDomainBase, IDownPatternNorDomain
    {
        /// <summary>
        /// The context only goes to PatternDomainBase; this class keeps no state of its own.
        /// </summary>
        public DownPatternNorDomainForNone(IFlowRunnerContext context) : base(context)
        {

        }

        public void CheckPatternLoad(PatternRecordLoad patternMessageBase)
        {
        }

        public void GetEachPieceOnorBytes(List<byte>[,] listOnorCrc, int k7Index, byte[] pageByteArray)
        {
        }

        public List<byte[]> GetOrders(byte[] pageBytesArray)
        {
            // A new empty list comes back on every call, never null, so callers can loop over it
            // safely.
            return new List<byte[]>();
        }

        public void ReadId8(K7Type k7Type)
        {

        }
        /// <summary>
        /// The token is never checked, so cancellation has no effect.
        /// </summary>
        public void SendK7Count(CancellationToken token = default(CancellationToken))
        {
        }

        public void SendK7Map(CancellationToken token = default(CancellationToken))
        {
        }

        /// <summary>
        /// Every argument is ignored, including the page position and counts, the temp path and the
        /// token.
        /// </summary>
        public List<byte[]> SendPatternPage(PatternRecordLoad patternMessageBase, int pageAddr, int allPageIndex, int allPageCount, int allPatternCount, string patTempPath = null, CancellationToken token = default(CancellationToken))
        {
            return new List<byte[]>();
        }

        public void SetAndCheckID8()
        {
        }
    }
}
