/*
 * Callback signature that passes an int index and a string named descr, the same shape as
 * ALTimeOutHandler.
 */
namespace AutoLinkProtocol
{
    public delegate void LLTimeOutHandler(int index, string descr);
}
