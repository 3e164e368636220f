/*
 * Builds the byte layout of a serializable type from its marked fields and properties, walking
 * from the type up through every base class. Members are ordered base class first, then by Order.
 * Each offset is the previous offset plus the previous minimum length. The info's MinByteLength
 * and IsFixedLength come from the last member, and Serializer caches one info per type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LANTAVEX.Serialization
{
    public class SerializableObjectInfo
    {
        public List<SerializableFieldAttribute> Fields { get; }
        public int MinByteLength { get; private set; }
        public bool IsFixedLength { get; private set; }

        public SerializableObjectInfo(Type t)
        {
            Fields = InitializeFields(t);
        }

        private List<SerializableFieldAttribute> InitializeFields(Type t)
        {
            List<SerializableFieldAttribute> result = new List<SerializableFieldAttribute>();
            BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type currentType = t;
            while (currentType != null)
            {
                MemberInfo[] memInfos = currentType.GetFields(flags).Cast<MemberInfo>().Concat(currentType.GetProperties(flags)).ToArray();
                // Each member records how deep its declaring class is, so the sort below can put
                // base-class members before derived ones.
                int inheritanceLevel = GetInheritanceLevel(currentType);
                foreach (MemberInfo memInfo in memInfos)
                {
                    SerializableFieldAttribute attr = (SerializableFieldAttribute)Attribute.GetCustomAttribute(memInfo, typeof(SerializableFieldAttribute));
                    if (attr != null)
                    {
                        attr.Initialize(memInfo, inheritanceLevel);
                        result.Add(attr);
                    }
                }
                currentType = currentType.BaseType;
            }

            result = result
                .OrderBy(attr => attr.InheritanceLevel)
                .ThenBy(attr => attr.Order)
                .ToList();

            for (int i = 0; i < result.Count; i++)
            {
                if (i == 0)
                    result[i].Offset = 0;
                else
                {
                    // Only the final member may have variable length. A variable-length member
                    // placed earlier would leave every later offset unknown, so construction
                    // fails.
                    if (!result[i - 1].IsFixedLength)
                        throw new Exception("Невозможно вычислить сдвиг для поля \"" + result[i].MemberInfo.Name + "\" в классе \"" + t.FullName + "\"");

                    // Example: an int at Order 1, a short at Order 2 and a UTF8 string at Order 3
                    // get offsets 0, 4 and 6. The total minimum length is 6, and the type is
                    // variable length.
                    result[i].Offset = result[i - 1].Offset + result[i - 1].MinByteLength;
                }
            }

            if (result.Count == 0)
                throw new Exception("Serializable fields not found.");

            var lastAttr = result[result.Count - 1];
            MinByteLength = lastAttr.Offset + lastAttr.MinByteLength;
            IsFixedLength = lastAttr.IsFixedLength;

            return result;
        }

        private int GetInheritanceLevel(Type type)
        {
            // System.Object has no base type and gets level 0, so a class deriving directly from
            // object is at level 1.
            if (type.BaseType == null)
                return 0;
            else
                return GetInheritanceLevel(type.BaseType) + 1;
        }
    }
}
