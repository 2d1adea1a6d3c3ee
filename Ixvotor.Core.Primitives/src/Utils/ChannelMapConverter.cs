/*
 * Renumbers channel numbers by map type, using lookup tables built once by reflection from
 * ChannelConvert attributes placed on the public ChannelMapType fields of this class. The static
 * constructor turns each public field into a source-to-target dictionary keyed by the
 * ChannelMapType that matches the field's name. The three K7Convert overloads then look up that
 * dictionary for the requested type and replace every channel number that has an entry. Numbers
 * without an entry pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Utils
{
    public static class ChannelMapConverter
    {
        private const int DEFALUT_ADD_MIN_RANGE = 65;
        private const int DEFALUT_ADD_MAX_RANGE = 128;

        private const int DEFALUT_SUB_MIN_RANGE = 129;
        private const int DEFALUT_SUB_MAX_RANGE = 192;

        private const int DEFAULT_ADD_OR_SUB_VALUE = 64;
        private const int SUBVALUE = 1;

        /// <summary>
        /// This field has no ChannelConvert attributes, so it maps to an empty dictionary and
        /// converting with DEFAULT changes no channel.
        /// </summary>
        public const ChannelMapType DEFAULT = ChannelMapType.DEFAULT;

#region Conver For One Key Map Function

        /// <summary>
        /// Each attribute maps one source channel to one target channel for SYNC_CLOCK, and every
        /// source from 129 to 256 appears exactly once. For example, 129 becomes 168 and 168
        /// becomes 154. A channel outside 129–256, such as 5, has no entry and stays 5.
        /// </summary>
        [ChannelConvert(129, 168)]
        [ChannelConvert(130, 167)]
        [ChannelConvert(131, 166)]
        [ChannelConvert(132, 165)]
        [ChannelConvert(133, 147)]
        [ChannelConvert(134, 148)]
        [ChannelConvert(135, 145)]
        [ChannelConvert(136, 146)]
        [ChannelConvert(137, 143)]
        [ChannelConvert(138, 144)]
        [ChannelConvert(139, 141)]
        [ChannelConvert(140, 142)]
        [ChannelConvert(141, 177)]
        [ChannelConvert(142, 137)]
        [ChannelConvert(143, 138)]
        [ChannelConvert(144, 178)]
        [ChannelConvert(145, 135)]
        [ChannelConvert(146, 136)]
        [ChannelConvert(147, 133)]
        [ChannelConvert(148, 134)]
        [ChannelConvert(149, 184)]
        [ChannelConvert(150, 183)]
        [ChannelConvert(151, 182)]
        [ChannelConvert(152, 181)]
        [ChannelConvert(153, 152)]
        [ChannelConvert(154, 132)]
        [ChannelConvert(155, 131)]
        [ChannelConvert(156, 151)]
        [ChannelConvert(157, 175)]
        [ChannelConvert(158, 176)]
        [ChannelConvert(159, 173)]
        [ChannelConvert(160, 174)]
        [ChannelConvert(161, 149)]
        [ChannelConvert(162, 129)]
        [ChannelConvert(163, 130)]
        [ChannelConvert(164, 150)]
        [ChannelConvert(165, 155)]
        [ChannelConvert(166, 156)]
        [ChannelConvert(167, 153)]
        [ChannelConvert(168, 154)]
        [ChannelConvert(169, 171)]
        [ChannelConvert(170, 172)]
        [ChannelConvert(171, 169)]
        [ChannelConvert(172, 170)]
        [ChannelConvert(173, 161)]
        [ChannelConvert(174, 164)]
        [ChannelConvert(175, 163)]
        [ChannelConvert(176, 162)]
        [ChannelConvert(177, 159)]
        [ChannelConvert(178, 160)]
        [ChannelConvert(179, 157)]
        [ChannelConvert(180, 158)]
        [ChannelConvert(181, 180)]
        [ChannelConvert(182, 140)]
        [ChannelConvert(183, 139)]
        [ChannelConvert(184, 179)]
        [ChannelConvert(185, 191)]
        [ChannelConvert(186, 192)]
        [ChannelConvert(187, 189)]
        [ChannelConvert(188, 190)]
        [ChannelConvert(189, 187)]
        [ChannelConvert(190, 188)]
        [ChannelConvert(191, 185)]
        [ChannelConvert(192, 186)]
        [ChannelConvert(193, 232)]
        [ChannelConvert(194, 231)]
        [ChannelConvert(195, 230)]
        [ChannelConvert(196, 229)]
        [ChannelConvert(197, 211)]
        [ChannelConvert(198, 212)]
        [ChannelConvert(199, 209)]
        [ChannelConvert(200, 210)]
        [ChannelConvert(201, 207)]
        [ChannelConvert(202, 208)]
        [ChannelConvert(203, 205)]
        [ChannelConvert(204, 206)]
        [ChannelConvert(205, 241)]
        [ChannelConvert(206, 201)]
        [ChannelConvert(207, 202)]
        [ChannelConvert(208, 242)]
        [ChannelConvert(209, 199)]
        [ChannelConvert(210, 200)]
        [ChannelConvert(211, 197)]
        [ChannelConvert(212, 198)]
        [ChannelConvert(213, 248)]
        [ChannelConvert(214, 247)]
        [ChannelConvert(215, 246)]
        [ChannelConvert(216, 245)]
        [ChannelConvert(217, 216)]
        [ChannelConvert(218, 196)]
        [ChannelConvert(219, 195)]
        [ChannelConvert(220, 215)]
        [ChannelConvert(221, 239)]
        [ChannelConvert(222, 240)]
        [ChannelConvert(223, 237)]
        [ChannelConvert(224, 238)]
        [ChannelConvert(225, 213)]
        [ChannelConvert(226, 193)]
        [ChannelConvert(227, 194)]
        [ChannelConvert(228, 214)]
        [ChannelConvert(229, 219)]
        [ChannelConvert(230, 220)]
        [ChannelConvert(231, 217)]
        [ChannelConvert(232, 218)]
        [ChannelConvert(233, 235)]
        [ChannelConvert(234, 236)]
        [ChannelConvert(235, 233)]
        [ChannelConvert(236, 234)]
        [ChannelConvert(237, 225)]
        [ChannelConvert(238, 228)]
        [ChannelConvert(239, 227)]
        [ChannelConvert(240, 226)]
        [ChannelConvert(241, 223)]
        [ChannelConvert(242, 224)]
        [ChannelConvert(243, 221)]
        [ChannelConvert(244, 222)]
        [ChannelConvert(245, 244)]
        [ChannelConvert(246, 204)]
        [ChannelConvert(247, 203)]
        [ChannelConvert(248, 243)]
        [ChannelConvert(249, 255)]
        [ChannelConvert(250, 256)]
        [ChannelConvert(251, 253)]
        [ChannelConvert(252, 254)]
        [ChannelConvert(253, 251)]
        [ChannelConvert(254, 252)]
        [ChannelConvert(255, 249)]
        [ChannelConvert(256, 250)]
        public const ChannelMapType SYNC_CLOCK = ChannelMapType.SYNC_CLOCK;

#endregion

        /// <summary>
        /// Filled only in the static constructor and only read afterwards, keyed by map type with
        /// one source-to-target dictionary per type.
        /// </summary>
        private static readonly Dictionary<ChannelMapType, Dictionary<int, int>> _ChannelConvertMapByTypeDictionary;

        static ChannelMapConverter()
        {
            _ChannelConvertMapByTypeDictionary = new Dictionary<ChannelMapType, Dictionary<int, int>>();

            var type = typeof(ChannelMapConverter);
            // GetFields() without binding flags returns only public fields, so the private
            // constants are not scanned. Every public field name must match a ChannelMapType
            // member, or Enum.Parse throws and the type fails to initialize.
            var fields = type.GetFields();

            foreach (var fieldInfo in fields)
            {
                var channelMapType = (ChannelMapType)Enum.Parse(typeof(ChannelMapType), fieldInfo.Name);

                // The sequence is empty for a field without attributes, which produces an empty
                // dictionary rather than a skipped entry.
                var attributes = fieldInfo.GetCustomAttributes<ChannelConvertAttribute>();
                if (attributes != null)
                {
                    // ToDictionary throws if two attributes on the same field share a Source, so
                    // each source may be listed only once per field.
                    var convertDictionary = attributes.ToDictionary(t => t.Source, t => t.Target);
                    // Add throws if two public fields parse to the same ChannelMapType.
                    _ChannelConvertMapByTypeDictionary.Add(channelMapType, convertDictionary);
                }
            }
        }

        /// <summary>
        /// Rewrites the caller's array in place and returns that same array. If the type has no
        /// table or channels is null, the input is returned untouched; a null input comes back as
        /// null.
        /// </summary>
        public static int[] K7Convert(int[] channels, ChannelMapType type)
        {
            if (_ChannelConvertMapByTypeDictionary.TryGetValue(type, out var convertDictionary) && channels != null)
            {
                for (var i = 0; i < channels.Length; i++)
                {
                    if (convertDictionary.TryGetValue(channels[i], out var targetChannel))
                    {
                        channels[i] = targetChannel;
                    }
                }
            }

            return channels;
        }

        /// <summary>
        /// Builds a new list from each element's Clone() result and sets No on that result, so the
        /// caller's list is not modified. Unlike the other overloads, an unknown type or a null
        /// input yields an empty list instead of the input.
        /// </summary>
        public static List<ChannelInfo> K7Convert(List<ChannelInfo> channels, ChannelMapType type)
        {
            var newChannels = new List<ChannelInfo>();
            if (_ChannelConvertMapByTypeDictionary.TryGetValue(type, out var convertDictionary) && channels != null)
            {
                foreach (var t in channels)
                {
                    var newChannelInfo = t.Clone();
                    if (convertDictionary.TryGetValue(t.No, out var targetChannel))
                    {
                        newChannelInfo.No = targetChannel;
                    }

                    newChannels.Add(newChannelInfo);
                }
            }

            return newChannels;
        }

        /// <summary>
        /// Works like the array overload: it replaces entries in the caller's list in place and
        /// returns the same list.
        /// </summary>
        public static List<int> K7Convert(List<int> channels, ChannelMapType type)
        {
            if (_ChannelConvertMapByTypeDictionary.TryGetValue(type, out var convertDictionary) && channels != null)
            {
                for (var i = 0; i < channels.Count; i++)
                {
                    if (convertDictionary.TryGetValue(channels[i], out var targetChannel))
                    {
                        channels[i] = targetChannel;
                    }
                }
            }

            return channels;
        }
    }

    /// <summary>
    /// 特殊通道类型的转换.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    sealed class ChannelConvertAttribute : Attribute
    {
        /// <summary>
        /// Channel number looked up during conversion; Target is the number it is replaced with.
        /// AllowMultiple lets one field carry many of these pairs.
        /// </summary>
        public int Source { get; }
        public int Target { get; }

        public ChannelConvertAttribute(int source, int target)
        {
            Source = source;
            Target = target;
        }
    }
}
