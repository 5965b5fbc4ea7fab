/*
 * Callback signature that receives only a Command, with no index argument.
 */
using AutoLinkProtocol.Commands;

namespace AutoLinkProtocol
{
    public delegate void LLCommandHandler(Command command);
}
