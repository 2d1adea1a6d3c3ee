using System.Reflection;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// Applies what a hardware generation fixes: the sub-versions named by the member's
    /// [HardwareAbstractVersionAttribute] entries and the settings named by its
    /// [FlowConfigurationAttribute] entries are written into the configuration by setting name.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    internal static class HardwareAbstractVersionHelper
    {
        /// <summary>
        /// A value that is not a single declared member (a combination of flags, or 0) carries no
        /// attributes, so nothing is changed. Values are parsed by FlowConfiguration.Update, which
        /// logs and skips text it cannot convert.
        /// </summary>
        internal static void HardwareAbstractVersionChanged(FlowConfiguration configuration, HardwareAbstractVersion version)
        {
            var field = typeof(HardwareAbstractVersion).GetField(version.ToString(), BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                return;
            }
            foreach (var attribute in field.GetCustomAttributes<HardwareAbstractVersionAttribute>())
            {
                configuration.Update(attribute.Name, attribute.Value);
            }
            foreach (var attribute in field.GetCustomAttributes<FlowConfigurationAttribute>())
            {
                configuration.Update(attribute.Name, attribute.Value);
            }
        }
    }
}
