/*
 * Declares the binning lookups a flow offers: soft bins found by name, by number or as the default
 * pass or fail bin, and BinningInfo queried by test suite, by suite plus signal, or by test
 * number.
 */
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Binning;

namespace Ixvotor.Core.Model
{
    public interface IFlowBinningProvider
    {
        /// <summary>
        /// An obsolete twin of BinningQuery with the same type; calls to it still compile but raise
        /// a warning.
        /// </summary>
        [System.Obsolete]
        IFlowBinningQuery BinningQuerier { get; }

        IFlowBinningQuery BinningQuery { get; }

        SoftBinMapInfo GetSoftBinMapInfoByName(string softBinName);

        SoftBinMapInfo GetSoftBinMapInfoByNumber(int number); 

        SoftBinMapInfo GetDefaultPassSoftBin();

        SoftBinMapInfo GetDefaultFailSoftBin();
    }


    public interface IFlowBinningQuery
    {
        /// <summary>
        /// <see cref="Query(string,string)"/>
        /// </summary>
        /// <param name="testSuite"></param>
        /// <returns></returns>
        BinningInfo Query(string testSuite);

        /// <summary>
        /// <see cref="Query(uint)"/>
        /// </summary>
        /// <param name="testSuite"></param>
        /// <param name="signal"></param>
        /// <returns></returns>
        BinningInfo Query(string testSuite, string signal);
        BinningInfo Query(uint testNo);
        int Count(string testSuite);
    }
}
