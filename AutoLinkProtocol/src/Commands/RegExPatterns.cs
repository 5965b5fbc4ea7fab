using System;

namespace AutoLinkProtocol.Commands
{
    public struct RegExPatterns
    {
        /// <summary>
        /// Only 'A' or 'N' are accepted as reply codes, so a reply carrying 'C' or 'R' counts as
        /// malformed. Group 1 is the code, group 2 the payload, group 3 the FCS.
        /// </summary>
        public static readonly string ASCII_DATA_FRAME = @"^\>([AN])\|([\x20-\x7E]*)\|([0-9a-fA-F]{2})\r$"; // '>X|...|CC\r' X: Function Code; ...: Payload; CC: Checksum
        /*
         *  Command Response Pattern
         */ 
        // 255/x\r

        public static readonly string PROTOCOL_ERROR = @"^(255)\/([1-3])$"; // '>A|255/x|CC\r' x: Error code
        /// <summary>
        /// Groups: command number 0, result 0-1, single-digit version.
        /// </summary>
        public static readonly string PROTOCOL_VERSION = @"^(0)\/([0-1])\/([0-9])$"; // '>A|0/RE/N|CC\r'  RE: Result; N: Version
        public static readonly string READ_FACTORY_INFO = @"^(1)\/([0-3])\/(\w+)\/(.+)$"; // '>A|1/RE/SerialNumber/MegajoulesTotalValue/Time-Stamp|CC\r' RE: Result
        public static readonly string WRITE_FACTORY_INFO = @"^(2)\/([0-1])$"; // '>A|2/RE|CC\r'  RE: Result
        public static readonly string READ_FW_VERSION = @"^(3)\/([0-1])\/(.+)\/(\d\d\d\d-\d\d-\d\d \d\d:\d\d:\d\d\.\d\d\d)\/(\d+)\/(\d+)$"; // '>A|3/RE/V1.R2.B3.G4.Y/Time-Stamp/V1/L1|CC\r' RE: Result
        public static readonly string UPGRADE_FIRMWARE = @"^(4)\/(0)$"; // '>A|4/0|CC\r'
        public static readonly string LIFE_CHECK = @"^(5)\/(0)$"; // '>A|5/0|CC\r'
        /// <summary>
        /// The field classes exclude '/' (0x2F) and '|' (0x7C), so values cannot contain either
        /// separator.
        /// </summary>
        public static readonly string READ_CONFIGURATION = @"^(6)\/([0-2])\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)\/([\x20-\x2E\x30-\x7B\x7D-\x7E]*)$"; // '>A|6/RE/T0/T1/T2/T3/T4/T5/Vs/Ts/DL/EE|CC\r' RE: Result
        public static readonly string WRITE_CONFIGURATION = @"^(7)\/([0-2])$"; // '>A|7/0|CC\r'
        public static readonly string NUMBER_OF_EVENTS = @"^(8)\/([0-1])\/(\d+)$"; // '>A|8/0/NE|CC\r' NE: Number of currently recorded events
        /// <summary>
        /// Group 4 takes every '/timestamp' at once, since [\x20-\x7E] also matches '/'; a reply
        /// with NE 0 and no timestamps still matches.
        /// </summary>
        public static readonly string READ_EVENTS = @"^(9)\/([0-1])\/(\d+)(\/[\x20-\x7E]+)*$"; // '>A|9/0/NE/Time-Stamp-1/Time-Stamp-2/.../Time-Stamp-n|CC\r'  NE: Number of currently recorded events
        public static readonly string CLEAR_EVENTS = @"^(10)\/([0-1])$"; // '>A|10/0|CC\r'
        public static readonly string DELETE_EVENTS = @"^(11)\/([0-1])$"; // '>A|11/0|CC\r'
        public static readonly string STATUS_LED = @"^(12)\/(0)\/([0-1])$"; // '>A|12/0/NE|CC\r'
        /// <summary>
        /// 34 signed counter fields after the result.
        /// </summary>
        public static readonly string READ_COUNTERS = @"^(13)\/([0-1])\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)\/(-?\d+)$"; // '>A|13/RE/N/L0/L1/.../L35|CC\r'
        public static readonly string RESET_COUNTERS = @"^(14)\/([0-1])$"; // '>A|14/0|CC\r'
        
        /*
         *  Number of Fields
         */
        public static readonly int PROTOCOL_VERSION_NUM_FIELDS = 3;
        /// <summary>
        /// The NUM_FIELDS counts exclude group 0, so Parse compares Groups.Count against count + 1.
        /// </summary>
        public static readonly int READ_FACTORY_INFO_NUM_FIELDS = 4;
        public static readonly int WRITE_FACTORY_INFO_NUM_FIELDS = 2;
        public static readonly int READ_FW_VERSION_NUM_FIELDS = 6;
        public static readonly int UPGRADE_FIRMWARE_NUM_FIELDS = 2;
        public static readonly int LIFE_CHECK_NUM_FIELDS = 2;
        public static readonly int READ_CONFIGURATION_NUM_FIELDS = 14;
        public static readonly int WRITE_CONFIGURATION_NUM_FIELDS = 2;
        public static readonly int NUMBER_EVENTS_NUM_FIELDS = 3;
        public static readonly int EVENTS_NUM_FIELDS = 4;
        public static readonly int CLEAR_EVENTS_NUM_FIELDS = 2;
        public static readonly int DELETE_EVENTS_NUM_FIELDS = 2;
        public static readonly int STATUS_LED_NUM_FIELDS = 3;
        public static readonly int READ_COUNTERS_NUM_FIELDS = 36;
        public static readonly int RESET_COUNTERS_NUM_FIELDS = 2;
       
    }
}
