namespace LANTAVEX.IO.Hierarchy.Entries
{
    /// <summary>
    /// An item that a container saves; it has no members of its own.
    /// </summary>
    public interface ISaveItem
    {
    }
}
