/*
 * Two-outcome result code, where OK has the underlying value 0 and KO has the value 1.
 */
#region Using directives


#endregion // Using directives

namespace AutoLinkProtocol.Commands
{
    public enum AppCode 
    {
        OK,
        KO
    }
}
