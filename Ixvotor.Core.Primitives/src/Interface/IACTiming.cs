/*
 * Declares the AC timing service, which applies timing by name, by ACTimingInfo or ACTimingSetting
 * values, or through a fluent IACTimingBatch. It uses the command factory and hardware types bound
 * through IService.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Primitives.Service.AcTiming;

namespace Ixvotor.Core.Primitives.Interface
{

    public interface IACTiming : IService<IACTimingCommandFactory, IActimingHardware>
    {
        IACTimingBatch CreateBatch();

        IList<ACTimingInfo> Clone(string acTimingName);

        void Execute(params ACTimingInfo[] acTimingInfos);

        void Execute(params ACTimingSetting[] settings);

        void Execute(string acTimingName);

        void TTRExecute(params ACTimingSetting[] settings);

        void TTRExecute(string acTimingName);
    }
}
