/*
 * Holds what is needed to process one packet type: its id, its type and its serializable fields,
 * plus a minimum byte length and a fixed-length flag, both taken from the last field.
 */
using System;
using System.Collections.Generic;
using LANTAVEX.Packets.Attributes;

namespace LANTAVEX.Packets.Helper
{
    /// <summary>
    /// Содержит информацию, необходимую для обработки пакета заданного типа.
    /// </summary>
    public class PacketDescription
    {

        #region Properties

        public ushort TypeId { get; }
        public Type Type { get; }
        public List<PacketFieldAttribute> Fields { get; }
        public int MinLength { get; }
        public bool IsFixedLength { get; }
        #endregion

        #region Constructors

        public PacketDescription(ushort typeId, Type type, List<PacketFieldAttribute> fields)
        {
            TypeId = typeId;
            Type = type;
            Fields = fields;
            // An empty field list throws here. If the last field has ByteLength -1, MinLength is
            // just its offset and the length is variable; otherwise offset 6 and length 4 give
            // MinLength 10.
            var lastField = Fields[Fields.Count - 1];
            if (lastField.ByteLength == -1)
            {
                MinLength = lastField.Offset;
                IsFixedLength = false;
            }
            else
            {
                MinLength = lastField.Offset + lastField.ByteLength;
                IsFixedLength = true;
            }
        }
        #endregion
    }
}
