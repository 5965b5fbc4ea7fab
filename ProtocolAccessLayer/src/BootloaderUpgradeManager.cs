/*
 * Produces the BSLScripter script for a bootloader image, which mass-erases the device instead of
 * erasing segments, and rejects any file not typed as a bootloader.
 */
using System.Text;

namespace ProtocolAccessLayer
{
	public class BootloaderUpgradeManager : UpgradeManager
	{
		/// <summary>
		/// 6 seconds for the erase and the password, 1 each approx 740 non-white space characters
		/// </summary>
		public static int ExpectedUpgradeDuration(string file)
		{
			// Uses integer division on the token count: a file of 7400 tokens gives 6 + 10 = 16
			// seconds.
			return (6 + GetFileSplitted(file).Length / 740);
		}

		public override string CreateScript(string comPort, string shortFileName)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("MODE 5xx " + comPort);
			sb.AppendLine("VERBOSE");
			sb.AppendLine("MASS_ERASE");
			sb.AppendLine("DELAY 2000");
			sb.AppendLine("RX_PASSWORD");
			sb.AppendLine("DELAY 2000");
			sb.AppendLine("RX_DATA_BLOCK " + shortFileName);
			sb.AppendLine("DELAY 2000");
			sb.AppendLine("SET_PC 0x5C70");

			return sb.ToString();
		}

		public BootloaderUpgradeManager(string firmwareFileName) : base (firmwareFileName)
		{
			// The base constructor has already checked the file, so only the type byte at index 32
			// of the parsed data is left to test.
			if (bytes[32] != (byte)FW_TYPE_BOOT)
			{
				throw new BLTypeException();
			}
		}
	}
}
