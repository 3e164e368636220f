/*
 * Lists three text encodings whose names match properties of System.Text.Encoding.
 */
namespace LANTAVEX.Packets.Attributes
{
    public enum Encodings
    {
        UTF8,
        Unicode,
        BigEndianUnicode,
    }
}
