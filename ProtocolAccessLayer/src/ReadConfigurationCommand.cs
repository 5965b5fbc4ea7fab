using CommonData;

namespace ProtocolAccessLayer
{
	/// <summary>
	/// Callback for protocol version responses, with the index of the device that answered.
	/// </summary>
	public delegate void DataProtocolVersionHandler(DataProtocolVersion data, int appLayerIndex);
	public delegate void DataReadConfigurationHandler(DataConfiguration data, int appLayerIndex);
}
