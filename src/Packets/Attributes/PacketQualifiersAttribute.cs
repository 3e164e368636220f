using System;
using System.Collections.Generic;

namespace LANTAVEX.Packets.Attributes
{
    /// <summary>
    /// Задает набор квалификаторов, используемых в методе SupportsData
    /// пользовательского DataReceiver'а.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PacketQualifiersAttribute : Attribute
    {
        public IList<Object> Qualifiers { get; }

        /// <summary>
        /// AllowMultiple lets a class carry several sets. The arguments are copied into a new list,
        /// so later changes to the array do not affect it.
        /// </summary>
        public PacketQualifiersAttribute(params Object[] qualifiers)
        {
            Qualifiers = new List<object>(qualifiers);
        }
    }
}
