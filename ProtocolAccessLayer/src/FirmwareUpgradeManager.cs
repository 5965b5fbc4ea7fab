/*
 * Produces the BSLScripter script for an application image: it sends the password file, erases
 * only the application segments one at a time, loads the file and sets the program counter. The
 * constructor rejects any file not typed as an application.
 */
using System.Text;
using log4net;

namespace ProtocolAccessLayer
{
	/// <summary>
	/// Manages the FW upgrade using BSLScripter
	/// </summary>
	public class FirmwareUpgradeManager : UpgradeManager
	{
		/// <summary>
		/// 20 seconds (overestimate) for the erase, 1 each approx 740 non-white space characters (underestimate)
		/// </summary>
		public static int ExpectedUpgradeDuration(string file)
		{
			// Integer division again: 7400 tokens gives 20 + 10 = 30 seconds.
			return (20 + GetFileSplitted(file).Length / 740);
		}

		public override string CreateScript(string comPort, string shortFileName)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("MODE 5xx " + comPort);
			sb.AppendLine("VERBOSE");
			sb.AppendLine("DELAY 2000");
			// CreateScripts writes pwd.txt before this script, so the file is present when
			// BSLScripter reads it.
			sb.AppendLine("RX_PASSWORD " + PWD_FILE_NAME);
			sb.AppendLine("DELAY 2000");

			// With 200 segments of 512 bytes this emits 200 lines, from 0x10000 up to 0x28E00, and
			// leaves memory outside that range untouched.
			for (long addr = APPL_START_ADDRESS; addr < APPL_START_ADDRESS + MAX_APPL_SEGMENTS * SEGMENT_SIZE; addr += SEGMENT_SIZE)
			{
				sb.AppendLine("ERASE_SEGMENT 0x" + addr.ToString("X"));
			}

			sb.AppendLine("DELAY 2000");
			sb.AppendLine("RX_DATA_BLOCK " + shortFileName);
			sb.AppendLine("DELAY 2000");
			sb.AppendLine("SET_PC 0x10070");

			return sb.ToString();
		}

		public FirmwareUpgradeManager(string firmwareFileName) : base (firmwareFileName)
		{
			// Byte 32 of the parsed data must be 'A'; a bootloader file fails here.
			if (bytes[32] != (byte)FW_TYPE_APPL)
			{
				throw new FwTypeException();
			}
		}
	}
}
