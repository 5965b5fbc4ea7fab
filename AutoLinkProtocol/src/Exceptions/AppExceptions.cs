/*
 * Exceptions raised while submitting commands and while checking and parsing replies at the
 * application layer. All except ALProtocolException and ALProtocolNotSupported carry the numeric
 * command ID in a public cmdId field set by the constructor. A handler can read that field to
 * learn which command failed without parsing the message.
 */
using System;

namespace AutoLinkProtocol.Exceptions
{
    public class ALWellFormedException : Exception
    {
        public int cmdId = -1;
        public ALWellFormedException(string message, int cmdId)
            : base(message)
        {
            this.cmdId = cmdId;
        }
    }

    public class ALCmdIDMismacht : Exception
    {
        public int cmdId = -1;
        public ALCmdIDMismacht(string message, int cmdId)
            : base(message)
        {
            this.cmdId = cmdId;
        }
    }

    public class ALCmdNotSupported : Exception
    {
        public int cmdId = -1;
        public ALCmdNotSupported(string message, int cmdId)
            : base(message)
        {
            this.cmdId = cmdId;
        }
    }

    public class ALResponseCodeException : Exception
    {
        public int cmdId = -1;
        public ALResponseCodeException(string message, int cmdId)
            : base(message)
        {
            this.cmdId = cmdId;
        }
    }

    public class ALProtocolException : Exception
    {
        public ALProtocolException(string message)
            : base(message)
        {
        }
    }

    public class ALProtocolNotSupported : Exception
    {
        /// <summary>
        /// Holds the protocol identifier text supplied by the thrower.
        /// </summary>
        public string protocolId = string.Empty; 
        public ALProtocolNotSupported(string message, string protocolId)
            : base(message)
        {
            this.protocolId = protocolId;
        }
    }
}
