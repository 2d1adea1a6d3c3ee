/*
 * XML shape of a "Test" element with an action, counts and command text. GetCommands turns that
 * text into byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixvotor.Core.Model.Xml
{
	
	[XmlType("Test")]
	[Serializable]
	public class CalibrationXmlInfo
	{
		[XmlElement("Action")]
		public string Action { get; set; }

		[XmlElement("CPLDCount")]
		public int CPLDCount { get; set; }

		[XmlElement("CommandCount")]
		public int CommandCount { get; set; }

		[XmlElement("Command")]
		public string Command { get; set; }

		/// <summary>
		/// 命令什麼初始化就什麼資料
		/// </summary>
		private List<byte[]> byteCommands = new List<byte[]>();
		public List<byte[]> ByteCommands { get => byteCommands; set => byteCommands = value; }

		/// <summary>
		/// 根據命令，不斷的初始化
		/// </summary>
		/// <param name="strInput"></param>
		/// <returns></returns>
		public static List<byte[]> GetCommands(string strInput)
		{
			List<byte[]> list = new List<byte[]>();
			string[] str_cmd = strInput.Split(';');

			// The last split piece is skipped, so text after the final ';' is ignored. "01-A2;FF;"
			// gives {0x01,0xA2} and {0xFF}, while without the trailing ';' the "FF" command would
			// be dropped.
			for (int i = 0; i < str_cmd.Length - 1; i++)
			{
				string[] parts = str_cmd[i].Split('-');
				byte[] byte_cmd = new byte[parts.Length];
				for (int j = 0; j < byte_cmd.Length; j++)
				{
					// Each part is read as hex after only newlines are trimmed. Other whitespace
					// or non-hex text throws FormatException, and a value above FF throws
					// OverflowException.
					byte_cmd[j] = Convert.ToByte(parts[j].Trim('\n'), 16);
				}
				list.Add(byte_cmd);
			}
			return list;
		}
	}
}
