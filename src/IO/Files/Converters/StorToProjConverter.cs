/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace LANTAVEX.IO.Files.Converters
{
    internal class StorToProjConverter
    {
        public StorToProjConverter()
        { }
    }
}
