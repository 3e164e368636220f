/*
 * Tree in which each TypeTreeElement stores an offset, a value and its parent, and maps child
 * values to child nodes; the root has no parent, offset 0 and a null value.
 */
using System;
using System.Collections.Generic;

namespace LANTAVEX.Packets.Helper.TypeFinding
{
    class TypeTree
    {
        private TypeTreeElement _root = new TypeTreeElement(null, 0, null);
    }

    class TypeTreeElement
    {
        public int Offset { get; }
        public object Value { get; }
        public TypeTreeElement Parent { get; }
        public Dictionary<object, TypeTreeElement> Children { get; } = new Dictionary<object, TypeTreeElement>();
        public TypeTreeElement(TypeTreeElement parent, Int32 offset, Object value)
        {
            Value = value;
            Parent = parent;
            Offset = offset;
        }
    }
}
