namespace CommonData
{
    /// <summary>
    /// The data a command sends or parses from its reply; Command.Data holds one.
    /// </summary>
    public interface IData
    {
    }
}
