/*
 * Callback signature that passes an int index and a string named descr.
 */
namespace AutoLinkProtocol
{
    public delegate void ALTimeOutHandler(int index, string descr);
}
