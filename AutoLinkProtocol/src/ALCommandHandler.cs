/*
 * Callback signature that takes a Command together with an int named appLayerIndex.
 */
using AutoLinkProtocol.Commands;

namespace AutoLinkProtocol
{
    public delegate void ALCommandHandler(Command command, int appLayerIndex);
}
