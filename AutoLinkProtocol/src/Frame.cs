/*
 * Holds one ASCII link-layer frame: '>', function code, '|', payload, '|', two hex checksum
 * digits, '\r'. Outgoing frames are built by ToString from FunCode, Payload and Fcs. Incoming
 * frames keep only RawData until LinkLayer.IsWellFormed fills the other fields from it.
 */
using System;
using System.Text;

namespace AutoLinkProtocol
{
    public class Frame
    {
        public const char START = '>';
        public const char PAYLOAD_SEPARATOR = '|';
        public const char END = '\r';

        public enum FCode
        {
            /// <summary>
            /// Each value is the character code of the letter sent: COMM is 'C', RETRY 'R', ACK
            /// 'A', NACK 'N'.
            /// </summary>
            COMM = 67,
            RETRY = 82,
            ACK = 65,
            NACK = 78
        }

        public Frame.FCode FunCode { get; set; }
        public String Payload { get; set; }
        public byte Fcs { get; set; }
        public String RawData { get; private set; }

        public Frame(String rawData)
        {
            this.RawData = rawData;
        }

        public Frame(Frame.FCode funCode)
        {
            this.FunCode = funCode;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Frame.START);// Start
            sb.Append((char)FunCode); // Function Code
            sb.Append(Frame.PAYLOAD_SEPARATOR);
            sb.Append(Payload); // Payload
            sb.Append(Frame.PAYLOAD_SEPARATOR);
            // Two lowercase hex digits, so 0x48 is written 48.
            sb.AppendFormat("{0:x2}", Fcs); // FCS
            sb.Append(Frame.END); // END
            return sb.ToString();
        }
    }
}
