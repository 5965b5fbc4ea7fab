/*
 * Command identifiers run from 0 for GET_PROTOCOL to 14 for RESET_COUNTERS. Each command class
 * casts its identifier to int as the leading number of its request payload, so reordering the
 * members changes those numbers.
 */
#region Using directives


#endregion // Using directives

namespace AutoLinkProtocol.Commands
{
    public enum Cmds
    {
        GET_PROTOCOL,
        READ_FACTORY_INFO,
        WRITE_FACTORY_INFO,
        READ_FW_VERSION,
        FW_UPGRADE,
        LIFE_CHECK,
        READ_CONFIGURATION,
        WRITE_CONFIGURATION,
        GET_NUMBER_EVENTS,
        GET_EVENTS,
        CLEAR_EVENTS,
        DELETE_EVENTS,
        SET_LED,
        READ_COUNTERS,
        RESET_COUNTERS
    }
}
