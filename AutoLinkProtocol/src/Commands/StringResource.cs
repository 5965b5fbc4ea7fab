/*
 * Names CmdFactory uses in reflection: the namespace it scans and the property it reads.
 */
using System.Collections.Generic;

namespace AutoLinkProtocol.Commands
{
    public struct StringResource
    {
        public static readonly string CMD_LIST_NAMESPACE = "AutoLinkProtocol.Commands.List";
        public static readonly string SUPPORTED_VERSION = "SupportedVersion";
    }
}
