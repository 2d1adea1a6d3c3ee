using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Binning;

namespace Ixvotor.Core.Primitives.Interface
{
	/// <summary>
	/// 判定模块
	/// </summary>
	public interface IJudger
	{
		/// <summary>
		/// Pattern结果判定
		/// </summary>
		/// <param name="result"></param>
		/// <param name="testNo"></param>
		void JudgePat(Result result, uint testNo);
		/// <summary>
		/// Pattern结果判定
		/// </summary>
		/// <param name="result"></param>
		/// <param name="binningInfo"></param>
		void JudgePat(Result result, BinningInfo binningInfo);
		/// <summary>
		/// 模拟,数字投点判定
		/// </summary>
		/// <param name="channelInfos"></param>
		/// <param name="testNo"></param>
		void JudgeMeasure(IEnumerable<ChannelInfo> channelInfos, uint testNo);
		/// <summary>
		/// 模拟,数字投点判定
		/// </summary>
		/// <param name="channelInfos"></param>
		/// <param name="binningInfo"></param>
		void JudgeMeasure(IEnumerable<ChannelInfo> channelInfos, BinningInfo binningInfo);
		/// <summary>
		/// 模拟,数字投点判定
		/// </summary>
		/// <param name="siteInfos"></param>
		/// <param name="pins"></param>
		/// <param name="binningInfo"></param>
		void JudgeMeasure(IEnumerable<SiteInfo> siteInfos, IEnumerable<string> pins, BinningInfo binningInfo);
		/// <summary>
		/// 测量单个site，使用指定binning bin投点
		/// </summary>
		/// <param name="site"></param>
		/// <param name="value"></param>
		/// <param name="binningInfo"></param>
		void JudgeMeasure(int site, double value, BinningInfo binningInfo);
		/// <summary>
		/// 由独立功能模块产生的结果进行投点
		/// </summary>
		/// <param name="siteNos"></param>
		/// <param name="resultPF"></param>
		/// <param name="binningInfo"></param>
		void JudgeFunc(List<int> siteNos, bool resultPF, BinningInfo binningInfo);
	}
}
