/*
 * Defines the firmware-file error hierarchy, with every specific failure deriving from
 * FirmwareFileException so callers can catch that single type; each subclass fixes its own
 * message.
 */
using System;

namespace ProtocolAccessLayer
{
	#region Firmware Exceptions

	public class FirmwareFileException : Exception
	{
		public FirmwareFileException() : base("Invalid firmware file") {}
		/// <summary>
		/// Lets callers replace the default text with their own message.
		/// </summary>
		public FirmwareFileException(string message) : base (message) { }
	}
	/// <summary>
	/// Thrown by UpgradeManager.Upgrade when BSLScripter.exe is not found relative to the current
	/// directory.
	/// </summary>
	public class FwBSLNotFoundException : FirmwareFileException
	{
		public FwBSLNotFoundException()
			: base("WACT not correctly installed for the current user. Please reinstall it")
		{ }
	}
	/// <summary>
	/// Thrown when the first token of the file is not '@' followed by hex digits.
	/// </summary>
	public class FwStartAddressException : FirmwareFileException
	{
		public FwStartAddressException() : base("Missing or invalid start address") { }
	}
	/// <summary>
	/// Thrown when the last token is not "q", which catches truncated files.
	/// </summary>
	public class FwEndDelimiterException : FirmwareFileException
	{
		public FwEndDelimiterException() : base("Missing or invalid end delimiter") { }
	}
	public class FwBadDataException : FirmwareFileException
	{
		public FwBadDataException() : base("Bad data") { }
	}
	public class FwSignatureException : FirmwareFileException
	{
		public FwSignatureException() : base("Invalid signature") { }
	}
	/// <summary>
	/// Raised in two cases: the file has fewer than 130 tokens, or the length in the header exceeds
	/// the maximum or differs from the data size minus the 16-byte header.
	/// </summary>
	public class FwLengthException : FirmwareFileException
	{
		public FwLengthException() : base("Invalid firmware length") { }
	}
	public class FwCrcException : FirmwareFileException
	{
		public FwCrcException() : base("Invalid firmware CRC") { }
	}
	/// <summary>
	/// Thrown by the FirmwareUpgradeManager constructor when byte 32 is not 'A'.
	/// </summary>
	public class FwTypeException : FirmwareFileException
	{
		public FwTypeException() : base("This file is not an application") { }
	}
	/// <summary>
	/// Thrown by the BootloaderUpgradeManager constructor when byte 32 is not 'B'.
	/// </summary>
	public class BLTypeException : FirmwareFileException
	{
		public BLTypeException() : base("This file is not a bootloader") { }
	}
	#endregion Firmware Exceptions
}
