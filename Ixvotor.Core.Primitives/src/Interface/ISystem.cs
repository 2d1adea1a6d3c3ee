using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.OI;
using System;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// System-wide entry point. Reset reinitialises the link and registers, so the relay and DC
    /// state set up earlier has to be applied again afterwards.
    /// </summary>
    public interface ISystem
	{
        #region 属性
        /// <summary>
        /// ISystem类型的CommandFactory对象
        /// </summary>
        [DocBrowsable(DocBrowsableState.Never)]
        ISystemCommandFactory CommandFactory { get; }

		/// <summary>
		/// 用于Site Manager
		/// </summary>
		ISiteManager SiteManager { get; }
		/// <summary>
		/// DCSetting Attribute
		/// </summary>
		IDCSetting DCSetting { get; }

		/// <summary>
		/// Load Board Relay
		/// </summary>
		ILoadBoardRelay LoadBoardRelay { get; }
		#endregion

		#region 方法

		/// <summary>
		/// GetWaferInfo
		/// </summary>
		/// <returns>WaferInfo</returns>
		WaferInfo GetWaferInfo();

        /// <summary>
        /// 系统复位，包括链接及其他寄存器初试化
        /// </summary>
        void Reset();
        /// <summary>
        /// 数字卡系统复位.数字卡不需要调用此方法，DIGITAL.COS模板，执行数字卡进行第一个Case时会自动复位数字imi
        /// </summary>
        void DigitalCardReset();
        /// <summary>
        /// 指定延时时间。毫秒
        /// </summary>
        /// <param name="milliseconds">延时的毫秒数</param>
        void Delay(int milliseconds);

		///<summary>
		/// 指定延时时间。微妙
		/// </summary>
		/// <param name="milliseconds">延时的毫秒数</param>
		/// <param name="mode"></param>
		void Delay(int milliseconds, DelayMode mode);
        /// <summary>
        /// 同步操作，用于MemoryPool
        /// </summary>
        /// <param name="action">同步操作</param>
        void WaitSynchronization(Action action = null);

        #endregion
    }
}
