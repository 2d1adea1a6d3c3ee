/*
 * XML shapes for a "Version" element with a version attribute and repeated "Level" children. Each
 * Level holds a port frequency maximum and minimum and two integer coefficients.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixvotor.Core.Model.Xml
{
	/// <summary>
	/// (H-0012)根據TT版本設定XML結構
	/// </summary>
	[XmlType("Version")]
	[Serializable]
	public class FrequenceByVersionXmlInfo
	{
		[XmlAttribute("version")]
		public string Version { get; set; }

		/// <summary>
		/// XmlElement on a list makes each Level appear directly under Version, with no wrapping
		/// element.
		/// </summary>
		[XmlElement(ElementName = "Level")]
		public List<FrequenceXmlInfo> FrequenceXmlInfos { get; set; }
	}

	[XmlType("Level")]
	[Serializable]
	public class FrequenceXmlInfo
	{
		[XmlElement("PortFrequenceMax")]
		public int PortFrequenceMax { get; set; }

		[XmlElement("PortFrequenceMin")]
		public int PortFrequenceMin { get; set; }

		[XmlElement("Coefficient")]
		public int Coefficient { get; set; }

		[XmlElement("SubCoefficient")]
		public int SubCoefficient { get; set; }
	}
}
