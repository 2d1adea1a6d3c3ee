using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
	/// <summary>
	/// Node类型
	/// </summary>
	public enum NodeType
	{
		/// <summary>
		/// 孤立的点
		/// </summary>
		IsolatedPoint=0,
		/// <summary>
		/// 分支点
		/// </summary>
		ForkPoint=1,
		/// <summary>
		/// 非分支点
		/// </summary>
		UnForkPoint=3,
	}
}
