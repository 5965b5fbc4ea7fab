/*
 * Each version is a single bit, so commands combine versions with | into SupportedVersion masks;
 * LAST has the same value as V1.
 */
#region Using directives


#endregion // Using directives

namespace AutoLinkProtocol.Commands
{
    #region ProtocolVersion

    public enum ProtocolVersion
    {
        V1 = 0x01,
        V2 = 0x02,
        V3 = 0x04,
        V4 = 0x08,
        LAST = V1
    }

    #endregion // ProtocolVersion

}
