/*
 * Declares the DC level service. Levels are set by name, by DCLevelInfo, per pin list with VIH,
 * VIL, VOH and VOL, or through a fluent IDCLevelBatch; VT has its own interface.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Primitives.Service;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IDCLevel : IService<IDCLevelCommandFactory, IDCLevelHardware>
    {
        IDCLevelBatch CreateBatch();

        IVT VT { get; }

        DCLevelInfo Clone(string dcLevelName);

        void Set(DCLevelInfo info);

        void Set(string name);

        void Set(string[] pinNames, double VIH, double VIL, double VOH, double VOL);

        void Set(string[] pinNames, double value,Type type);
    }
}
