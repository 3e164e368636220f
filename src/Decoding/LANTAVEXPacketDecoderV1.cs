/*
 * Declares a public class with no base type and no members.
 */
namespace LANTAVEX.Decoding
{
    public class LANTAVEXPacketDecoderV1
    {
    }
}
