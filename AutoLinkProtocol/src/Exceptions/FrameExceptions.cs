/*
 * Exceptions of the link layer and the USB driver wrapper. FTDIManager throws the FT one on driver
 * errors or short writes. LinkLayer turns failures in Open and Execute into LLFatalException and
 * reports malformed, bad-checksum and exhausted-NACK replies with the command ID in cmdId.
 */
using System;

namespace AutoLinkProtocol.Exceptions
{
    public class LLFatalException : Exception
    {
        public LLFatalException(string message)
            : base(message)
        {
        }
    }

    public class LLTimeOutException : Exception
    {
        public LLTimeOutException(string message)
            : base(message)
        {
        }
    }

    public class LLCrcException : Exception
    {
        public int cmdId = -1;
        public LLCrcException(string message, int cmdId)
            : base(message)
        {
            this.cmdId = cmdId;
        }
    }

    public class LLWellFormedException : Exception
    {
        public int cmdId = -1;
        public LLWellFormedException(string message, int cmdId)
            : base(message)
        {
            this.cmdId = cmdId;
        }
    }

    public class LLNackException : Exception
    {
        public int cmdId = -1;
        public LLNackException(string message, int cmdId)
            : base(message)
        {
            this.cmdId = cmdId;
        }
    }

    public class FTFatalException : Exception
    {
        public FTFatalException(string message)
            : base(message)
        {
        }
    }
}
