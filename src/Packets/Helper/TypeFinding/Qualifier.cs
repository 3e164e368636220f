/*
 * Immutable pair of an offset and an object value, both set at construction.
 */
using System;

namespace LANTAVEX.Packets.Helper.TypeFinding
{
    class Qualifier
    {
        #region Свойства пакета

        public int Offset { get; }
        public object Value { get; }
        #endregion

        public Qualifier(Int32 offset, Object value)
        {
            Value = value;
            Offset = offset;
        }
    }
}
