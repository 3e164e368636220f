/*
 * Marks a field or property for the binary layout and, once initialized, carries what is needed to
 * read or write it: the member, its type, offset and minimum byte size, whether its size is fixed,
 * and the text encoding for strings. SerializableObjectInfo finds these attributes, calls
 * Initialize with the member and its inheritance depth, and assigns Offset after sorting.
 * Serializer reads these attributes when it copies bytes.
 */
using LANTAVEX.Packets.Attributes;
using System;
using System.Reflection;
using System.Text;

namespace LANTAVEX.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializableFieldAttribute : Attribute
    {
        public int InheritanceLevel { get; private set; }
        public int Order { get; }
        public MemberInfo MemberInfo { get; private set; }
        public Type FieldType { get; private set; }

        public int Offset { get; internal set; }
        public int MinByteLength { get; private set; }
        public int MinArrayLength { get; }

        public bool IsFixedLength { get; private set; }
        public Encoding StringEncoding { get; }

        public SerializableFieldAttribute(int order, int minArrayLength = 0, bool isFixedLength = true)
        {
            Order = order;
            MinArrayLength = minArrayLength;
            IsFixedLength = isFixedLength;
        }

        /// <summary>
        /// This form always marks the member as variable length, so the member must come last in
        /// the layout. Only UTF8, Unicode and BigEndianUnicode are accepted.
        /// </summary>
        public SerializableFieldAttribute(int order, Encodings encodingName)
        {
            Order = order;
            IsFixedLength = false;
            switch (encodingName)
            {
                case Encodings.UTF8:
                    StringEncoding = Encoding.UTF8;
                    break;

                case Encodings.Unicode:
                    StringEncoding = Encoding.Unicode;
                    break;

                case Encodings.BigEndianUnicode:
                    StringEncoding = Encoding.BigEndianUnicode;
                    break;

                default:
                    throw new NotSupportedException("Кодировка не поддерживается");
            }
        }

        public void Initialize(MemberInfo memInfo, int inheritanceLevel)
        {
            MemberInfo = memInfo;       
            InheritanceLevel = inheritanceLevel;
            FieldType = GetMemberInfoType(MemberInfo);
            // For an array, the minimum size is the element size times MinArrayLength, so int[]
            // with minArrayLength 3 gives 12. Strings give 0, and nested serializable types give
            // their own minimum length.
            MinByteLength = Serializer.GetTypeByteLength(FieldType, MinArrayLength);
            // A nested serializable member takes the fixed-length flag of its type, overriding the
            // value set by the constructor.
            if (typeof(ISerializable).IsAssignableFrom(FieldType))
                IsFixedLength = Serializer.GetInfo(FieldType).IsFixedLength;
        }

        private Type GetMemberInfoType(MemberInfo memInfo)
        {
            Type result = null;
            if (memInfo is FieldInfo)
                result = (memInfo as FieldInfo).FieldType;
            else if (memInfo is PropertyInfo)
                result = (memInfo as PropertyInfo).PropertyType;
            return result;
        }

        public override string ToString()
        {
            return MemberInfo != null ? $"{MemberInfo.Name} (Offset: {Offset}, MinByteLength: {MinByteLength}, IsFixedLength: {IsFixedLength})" : base.ToString();
        }
    }
}
