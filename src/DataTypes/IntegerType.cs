/*
 * Maps a serialized one-byte type code to the CLR integer type it names.
 */
using System;
using LANTAVEX.Serialization;

namespace LANTAVEX.DataTypes
{
    public class IntegerType : ISerializable
    {

        #region Propertis, constructors and fields.

        [SerializableField(0, 0, true)]
        private byte _typeBits;

        public Type Value
        {
            get
            {
                // The low bits give the width (0x08, 0x10, 0x20), and bit 0x80 marks a signed
                // type, so 0x90 = 0x80 | 0x10 is Int16. Any other code, including 0, yields null.
                switch (_typeBits)
                {
                    case 0x08: return typeof(Byte);
                    case 0x10: return typeof(UInt16);
                    case 0x20: return typeof(UInt32);
                                                        
                                                        
                    case 0x88: return typeof(SByte);
                    case 0x90: return typeof(Int16);
                    case 0xA0: return typeof(Int32);
                    default: return null;
                }
            }
        }

        public IntegerType()
        {

        }
        #endregion

    }
}
