/*
 * Declares callback signatures that hand a subscriber a payload type from CommonData together with
 * an integer application-layer index.
 */
using CommonData;

namespace ProtocolAccessLayer
{
    public delegate void DataReadFactoryInfoHandler(DataFactoryInfo data, int appLayerIndex);
    public delegate void DataResetCountersHandler(DataDelete data, int appLayerIndex);
    public delegate void DataReadFwVersionHandler(DataFwVersion data, int appLayerIndex);
    public delegate void DataWriteFactoryInfoHandler(DataFactoryInfo data, int appLayerIndex);
    public delegate void DataStatusLedHandler(DataStatusLed data, int appLayerIndex);
    /// <summary>
    /// Unlike the others, this callback carries no data object, only an integer index and a
    /// description string.
    /// </summary>
    public delegate void TimeOutHandler(int index, string descr);
    public delegate void DataWriteConfigurationHandler(DataConfiguration data, int appLayerIndex);
    public delegate void DataProtocolVersionHandler(DataProtocolVersion data, int appLayerIndex);
    /// <summary>
    /// Shares its exact signature with DataWriteConfigurationHandler, as the two factory-info
    /// handlers do, so one method can serve both.
    /// </summary>
    public delegate void DataReadConfigurationHandler(DataConfiguration data, int appLayerIndex);

}
