namespace LANTAVEX.Serialization
{
    /// <summary>
    /// Marks a type that Serializer lays out by its [SerializableField] members; it has no members
    /// of its own, since the fields are found by reflection.
    /// </summary>
    public interface ISerializable
    {
    }
}
