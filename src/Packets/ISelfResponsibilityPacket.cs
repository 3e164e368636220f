/*
 * Contract for a packet that fills itself from a byte range and writes itself out as a new array.
 */
namespace LANTAVEX.Packets
{
    public interface ISelfResponsibilityPacket
    {

        void FromBinary(byte[] buffer, int offset, int length);

        byte[] ToBinary();
    }
}
