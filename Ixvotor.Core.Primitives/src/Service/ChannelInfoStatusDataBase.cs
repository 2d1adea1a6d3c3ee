using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// Represents the base class for formatting channel information and its status into a human-readable string.
    /// </summary>
    /// <remarks>
    /// This abstract class provides common formatting and utility methods for derived classes
    /// that handle the display of channel information, including site states and markings.
    /// </remarks>
    internal abstract class ChannelInfoStatusDataBase
    {
        /// <summary>
        /// Represents the string format indicating a passed state.
        /// </summary>
        private const string PASS = " P ";

        /// <summary>
        /// Represents the string format indicating a failed state.
        /// </summary>
        private const string FAIL = "*F*";

        /// <summary>
        /// Represents the separator line used in the output format.
        /// </summary>
        protected const string SEPARATOR = "-------------------------------------------------------------------------------------------------------------------------------------------";

        /// <summary>
        /// Formats the site state as a human-readable string.
        /// </summary>
        protected string FormatSiteState(bool? siteState)
        {
            // A null state means no result yet and prints "N/A"; only an explicit false prints the
            // failure marker.
            return siteState switch
            {
                null => "N/A",
                true => PASS,
                _ => FAIL
            };
        }

        /// <summary>
        /// Formats the site mark state as a human-readable string.
        /// </summary>
        protected string FormatSiteMarkState(bool? isSiteMark)
        {
            // An unset mark is treated the same as false, so a site shows "Enable" unless it is
            // explicitly marked.
            if (isSiteMark == null || !isSiteMark.Value)
            {
                return "Enable";
            }
            return "Marked";
        }
    }
}
