/*
 * Maps packet classes to sequences of qualifier values and turns raw buffers into packet objects
 * and back. The constructor reads PacketQualifiersAttribute from every concrete type in one
 * assembly and builds a tree of dictionaries keyed by qualifiers, with the packet Type at each
 * leaf. Lookup walks that tree with the qualifiers a subclass extracts from a buffer, and
 * FromBinary hands the type it finds to Serializer. Static FromByteArray and ToByteArray convert
 * single values, enums and arrays to and from bytes, and the channel decoders use them as well.
 * EnumQualifierComparer lets an enum member and a plain number of the same underlying type reach
 * the same tree node.
 */
using LANTAVEX.Packets.Attributes;
using LANTAVEX.Packets.Helper;
using LANTAVEX.Packets.Helper.Exceptions;
using LANTAVEX.Serialization;
using LANTAVEX.Serialization.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnitsNet;
using LANTAVEX.Extensions;

namespace LANTAVEX.Packets
{
    public abstract class LANTAVEXHelper
    {
        private byte[] _tempBuffer = new byte[4];
        /// <summary>
        /// Root of the qualifier tree: each value is either a nested dictionary for the next
        /// qualifier or a packet Type that ends a path. It is built once in the constructor and
        /// only read afterwards.
        /// </summary>
        private readonly Dictionary<object, object> _qualifiersDictionary;

        protected Stopwatch stopWatch = new Stopwatch();

        /// <summary>
        /// Registers every non-abstract type in unitsEnumType's assembly that carries a
        /// PacketQualifiersAttribute; unitsEnumType only selects the assembly. Each attribute adds
        /// one path, so a type with two attributes can be reached by two qualifier sequences. For
        /// example, qualifiers [u, c] make root[u] a dictionary and set root[u][c] to the type.
        /// </summary>
        protected LANTAVEXHelper(Type unitsEnumType)
        {
            Debug.WriteLine("--------------------------------------------------------");
            Debug.WriteLine("Инициализация LANTAVEXHelper...");

            // The root and every nested level use EnumQualifierComparer. Without it, a boxed byte
            // would never equal a byte-based enum key, and GetPacketType(byte, byte) would find
            // nothing.
            _qualifiersDictionary = new Dictionary<object, object>(new EnumQualifierComparer());

            foreach (Type type in Assembly.GetAssembly(unitsEnumType).GetTypes())
            {
                if (type.IsAbstract)
                {
                    continue;
                }

                if (!TryGetQualifiers(type, out var listOfQualifiersList))
                {
                    continue;
                }

                foreach (IList<object> qualifiersList in listOfQualifiersList)
                {
                    IDictionary<object, object> currentDictionary = _qualifiersDictionary;

                    for (int i = 0; i < qualifiersList.Count; i++)
                    {
                        object qualifier = qualifiersList[i];

                        // If two types share a path, the type scanned last wins. A shorter path
                        // that ends where a longer one branches overwrites that branch with a
                        // type, and a longer path scanned later replaces that type with a branch.
                        if (i == qualifiersList.Count - 1)
                            currentDictionary[qualifier] = type;
                        else
                        {
                            // An existing branch is reused, so paths that share a prefix share
                            // nodes. A new branch gets the same comparer as the root.
                            if (!(currentDictionary.TryGetValue(qualifier, out object node) && node is IDictionary<object, object>)) currentDictionary[qualifier] = new Dictionary<object, object>(new EnumQualifierComparer());
                            currentDictionary = (IDictionary<object, object>)currentDictionary[qualifier];
                        }
                    }
                }
            }

            Debug.WriteLine("Инициализация LANTAVEXHelper окончена.");
            Debug.WriteLine("--------------------------------------------------------");
        }

        /// <summary>
        /// Returns the qualifier list of every PacketQualifiersAttribute on the type itself, since
        /// inherit is false. When there are none, it returns false and null.
        /// </summary>
        public bool TryGetQualifiers(Type type, out IList<IList<object>> qualifiersList)
        {
            var attributes = type.GetCustomAttributes(typeof(PacketQualifiersAttribute), false);
            if (attributes.Length == 0)
            {
                qualifiersList = null;
                return false;
            }

            qualifiersList = ((PacketQualifiersAttribute[])attributes).Select(attr => attr.Qualifiers).ToList();
            return true;
        }

        public bool TryGetFirstQualifiers(Type type, out IList<object> qualifiers)
        {
            var attributes = type.GetCustomAttributes(typeof(PacketQualifiersAttribute), false);
            if (attributes.Length == 0)
            {
                qualifiers = null;
                return false;
            }

            qualifiers = ((PacketQualifiersAttribute)attributes[0]).Qualifiers;
            return true;
        }

        /// <summary>
        /// Throwing counterpart of TryGetFirstQualifiers: it uses only the first attribute, and a
        /// type without one raises a plain Exception that names the type.
        /// </summary>
        private IList<object> GetQualifiers(Type type)
        {
            var attributes = type.GetCustomAttributes(typeof(PacketQualifiersAttribute), false);
            if (attributes.Length == 0)
                throw new Exception($"Для типа {type} не определен набор спецификаторов.");

            return ((PacketQualifiersAttribute)attributes[0]).Qualifiers;
        }

        /// <summary>
        /// Qualifier 0 is read as the unit and qualifier 1 as the command, both enums reduced to
        /// their underlying value. A type with fewer than two qualifiers makes the index fail.
        /// </summary>
        public byte GetPacketUnit(Type packetType) => (byte)((Enum)GetQualifiers(packetType)[0]).CastToUnderlyingType();

        public byte GetPacketCommand(Type packetType) => (byte)((Enum)GetQualifiers(packetType)[1]).CastToUnderlyingType();

        /// <summary>
        /// Resolves only types whose path is exactly two qualifiers long. Shorter or longer paths,
        /// or no match, end in UnknownPacketException.
        /// </summary>
        public Type GetPacketType(byte unit, byte command) => GetPacketType(new List<object> { unit, command });

        public abstract bool TryDecodePacket(byte[] buffer, int offset, int length, bool decodeTimeStamp, out LANTAVEXPacket packet, out Exception exception, bool checkCRC = true);

        public LANTAVEXPacket FromBinary(byte[] buffer, int offset, int length)
        {
            // Throws UnknownPacketException before any deserializing when the buffer's qualifiers
            // lead nowhere in the tree.
            Type packetType = GetPacketType(buffer, offset, length);

            try
            {
                return (LANTAVEXPacket)Serializer.Deserialize(buffer, offset, length, packetType);
            }
            catch (InvalidLengthException)
            {
                // The length error is rethrown in whole-packet terms by adding 0x10 header bytes
                // to the actual length and to the minimum. Only fixed-length types get a numeric
                // maximum; variable-length types show ∞. For example, length 20 against a fixed
                // 8-byte body reports 36 outside [24; 24].
                var info = Serializer.GetInfo(packetType);

                int headerLen = 0x10;

                int actualLen = length + headerLen;
                int minLen = info.MinByteLength + headerLen;
                string maxLen = info.IsFixedLength ? (info.MinByteLength + headerLen).ToString() : "∞";

                throw new InvalidLengthException(string.Format("Фактическая длина пакета ({0}) не попадает в интервал [{1}; {2}]", actualLen, minLen, maxLen));
            }
        }

        public byte[] ToBinary(LANTAVEXPacket packet) => Serializer.Serialize(packet);

        private Type GetPacketType(byte[] buffer, int offset, int length)
        {
            List<object> qualifiers = GetQualifiers(buffer, offset, length);

            return GetPacketType(qualifiers);
        }

        private Type GetPacketType(IEnumerable<object> qualifiers)
        {
            if (TryGetPacketType(qualifiers, out Type type)) return type;
            else throw new UnknownPacketException();
        }

        /// <summary>
        /// Walks the tree one qualifier at a time. It fails when a key is missing, when a Type is
        /// reached while qualifiers remain, or when the sequence ends on a branch instead of a
        /// Type. An empty sequence ends on the root and so fails too.
        /// </summary>
        public bool TryGetPacketType(IEnumerable<object> qualifiers, out Type type)
        {
            type = null;
            object baseDictionary = _qualifiersDictionary;

            foreach (object qualifier in qualifiers)
            {
                if (!(baseDictionary is Dictionary<object, object> nextDictionary) || !nextDictionary.TryGetValue(qualifier, out baseDictionary)) return false;
            }

            type = baseDictionary as Type;
            if (type == null) return false;

            return true;
        }

        public abstract byte[] EncodePacket(LANTAVEXPacket packet, bool encodeTimeStamp);

        public static T FromByteArray<T>(Stream inputStream, int byteLength, bool reverseDirection = false, Encoding encoding = null)
             => (T)FromByteArray(inputStream, typeof(T), byteLength, reverseDirection, encoding);

        /// <summary>
        /// A zero or negative length throws ArgumentException before the stream is read. Otherwise
        /// exactly byteLength bytes are taken and decoded from offset 0.
        /// </summary>
        public static object FromByteArray(Stream inputStream, Type destType, int byteLength, bool reverseDirection = false, Encoding encoding = null)
        {
            if (byteLength <= 0) throw new ArgumentException();

            byte[] bytes = reverseDirection ? inputStream.ReadBackExact(byteLength) : inputStream.ReadExact(byteLength);

            return FromByteArray(bytes, 0, byteLength, destType, encoding);
        }

        /// <summary>
        /// Writes the bytes with no length prefix, so the reader must know the length in advance.
        /// </summary>
        public static void ToByteArray(object value, Stream outputStream, Encoding encoding = null)
        {
            byte[] bytes = ToByteArray(value, encoding);
            outputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Checks run in the order ISerializable, enum, array, then primitive type code, so a type
        /// that matches an earlier check never reaches a later one. Scalars are read in the
        /// machine's byte order through BitConverter and ignore byteLength. Strings are the
        /// exception: they use all byteLength bytes and need a non-null encoding.
        /// </summary>
        public static object FromByteArray(byte[] buffer, int offset, int byteLength, Type type, Encoding encoding = null)
        {
            object target;

            if (typeof(ISerializable).IsAssignableFrom(type))
            {
                target = Serializer.Deserialize(buffer, offset, byteLength, type);
            }
            else if (type.IsEnum)
            {
                Type enumType = Enum.GetUnderlyingType(type);
                // Reads as many bytes as the underlying type's size and ignores byteLength: a
                // byte-based enum takes one byte and an int-based one takes four. The number is
                // then boxed as the enum.
                target = Enum.ToObject(type, FromByteArray(buffer, offset, Marshal.SizeOf(enumType), enumType));
            }
            else if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // With a 4-byte element length, byteLength 12 gives 3 elements, while byteLength
                // 10 fails the divisibility check.
                int elementLen = Serializer.GetTypeByteLength(elementType);

                if (byteLength % elementLen != 0)
                    throw new InvalidLengthException($"Длина массива ({byteLength}) некратна длине элемента ({elementLen})");


                if (elementType == null) throw new ArgumentException();

                var a = Array.CreateInstance(elementType, byteLength / elementLen);

                // Primitive elements are bulk-copied in one step in machine byte order. Other
                // elements are accepted only when they are fixed-length ISerializable types, and
                // each is decoded at offset + elementLen * i.
                if (elementType.IsPrimitive) Buffer.BlockCopy(buffer, offset, a, 0, byteLength);
                else if (typeof(ISerializable).IsAssignableFrom(elementType) && Serializer.GetInfo(elementType).IsFixedLength)
                {
                    for (int i = 0; i < a.Length; i++)
                        a.SetValue(FromByteArray(buffer, offset + elementLen * i, elementLen, elementType), i);
                }
                else throw new NotSupportedException();

                target = a;
            }
            else switch (Type.GetTypeCode(type))
                {
                    case TypeCode.SByte:
                        target = (sbyte)buffer[offset];
                        break;
                    case TypeCode.Int16:
                        target = BitConverter.ToInt16(buffer, offset);
                        break;
                    case TypeCode.Int32:
                        target = BitConverter.ToInt32(buffer, offset);
                        break;
                    case TypeCode.Int64:
                        target = BitConverter.ToInt64(buffer, offset);
                        break;
                    case TypeCode.Byte:
                        target = buffer[offset];
                        break;
                    case TypeCode.UInt16:
                        target = BitConverter.ToUInt16(buffer, offset);
                        break;
                    case TypeCode.UInt32:
                        target = BitConverter.ToUInt32(buffer, offset);
                        break;
                    case TypeCode.UInt64:
                        target = BitConverter.ToUInt64(buffer, offset);
                        break;
                    case TypeCode.Single:
                        target = BitConverter.ToSingle(buffer, offset);
                        break;
                    case TypeCode.Double:
                        target = BitConverter.ToDouble(buffer, offset);
                        break;
                    case TypeCode.Boolean:
                        target = BitConverter.ToBoolean(buffer, offset);
                        break;
                    case TypeCode.String:
                        target = encoding.GetString(buffer, offset, byteLength);
                        break;

                default:
                        throw new Exception($"Не удалось преобразовать массив байт в тип \"{type}\".");
                }

            return target;
        }

        /// <summary>
        /// Mirror of FromByteArray, with the same check order. A null value throws on GetType. Only
        /// strings use the encoding, and they need a non-null one.
        /// </summary>
        public static byte[] ToByteArray(object value, Encoding encoding = null)
        {
            byte[] target;

            Type valueType = value.GetType();

            if (value is ISerializable serializable)
            {
                target = Serializer.Serialize(serializable);
            }
            else if (valueType.IsEnum)
            {
                Type enumType = Enum.GetUnderlyingType(valueType);
                // Converts the enum to its underlying integral type and recurses, so an enum is
                // written exactly like its number.
                target = ToByteArray(Convert.ChangeType(value, enumType));
            }
            else if (valueType.IsArray)
            {
                Array arr = (Array)value;
                int elementLen = Serializer.GetTypeByteLength(valueType.GetElementType());

                Type elementType = valueType.GetElementType();

                if (elementType == null) throw new ArgumentException();

                // The buffer is sized from the element length, so three 2-byte elements give 6
                // bytes. Each fixed-length ISerializable element is serialized and copied into its
                // slot at i * elementLen.
                target = new byte[elementLen * arr.Length];

                if (elementType.IsPrimitive) Buffer.BlockCopy(arr, 0, target, 0, target.Length);
                else if (typeof(ISerializable).IsAssignableFrom(elementType) && Serializer.GetInfo(elementType).IsFixedLength)
                {
                    for (int i = 0; i < arr.Length; i++)
                        Buffer.BlockCopy(ToByteArray(arr.GetValue(i)), 0, target, i * elementLen, elementLen);
                }
                else throw new NotSupportedException();
            }
            else switch (Type.GetTypeCode(valueType))
                {
                    case TypeCode.SByte:
                        target = new[] { (byte)(sbyte)value };
                        break;
                    case TypeCode.Int16:
                        target = BitConverter.GetBytes((short)value);
                        break;
                    case TypeCode.Int32:
                        target = BitConverter.GetBytes((int)value);
                        break;
                    case TypeCode.Int64:
                        target = BitConverter.GetBytes((long)value);
                        break;
                    case TypeCode.Byte:
                        target = new[] { (byte)value };
                        break;
                    case TypeCode.UInt16:
                        target = BitConverter.GetBytes((ushort)value);
                        break;
                    case TypeCode.UInt32:
                        target = BitConverter.GetBytes((uint)value);
                        break;
                    case TypeCode.UInt64:
                        target = BitConverter.GetBytes((ulong)value);
                        break;
                    case TypeCode.Single:
                        target = BitConverter.GetBytes((float)value);
                        break;
                    case TypeCode.Double:
                        target = BitConverter.GetBytes((double)value);
                        break;
                    case TypeCode.Boolean:
                        target = BitConverter.GetBytes((bool)value);
                        break;
                    case TypeCode.String:
                        target = encoding.GetBytes((string)value);
                        break;
                    default:
                        throw new Exception($"Не удалось преобразовать тип \"{valueType}\" в массив байт.");
                }

            return target;
        }

        /// <summary>
        /// Prints the elapsed time as hours:minutes:seconds.hundredths, so 1.234 s prints
        /// 00:00:01.23. Reset then stops the stopwatch and sets it to zero.
        /// </summary>
        public void WriteStatistics()
        {
            var el = stopWatch.Elapsed;
            string timeStamp = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", el.Hours, el.Minutes, el.Seconds, el.Milliseconds / 10);
            Debug.WriteLine("Статистика LANTAVEXHelper: " + timeStamp);
            stopWatch.Reset();
        }

        /// <summary>
        /// Must return the buffer's qualifiers in the same order as the attribute lists, because
        /// TryGetPacketType matches them against the tree level by level.
        /// </summary>
        protected abstract List<object> GetQualifiers(byte[] buffer, int offset, int length);
        public abstract void SetQualifiers(LANTAVEXPacket packet);
    }

    public abstract class LANTAVEXPacket : ISerializable
    {
        public long TimeStamp { get; set; }
        public abstract byte Unit { get; set; }
        public abstract byte Command { get; set; }

        internal byte[] Row { get; set; } = null;

        protected LANTAVEXPacket()
        {
            TimeStamp = DateTime.Now.Ticks;
        }
    }
}
namespace LANTAVEX.Packets.Helper
{
    /// <summary>
    /// Equality used by every qualifier dictionary. An enum is compared by its underlying value, so
    /// a byte-based enum member with value 3 equals a boxed (byte)3. Boxed numbers of different
    /// types still differ, because a boxed int never equals a boxed byte.
    /// </summary>
    public class EnumQualifierComparer : IEqualityComparer<object>
    {
        public bool Equals(object x, object y)
        {
            object objX = x.GetType().IsEnum ? Convert.ChangeType(x, Enum.GetUnderlyingType(x.GetType())) : x;
            object objY = y.GetType().IsEnum ? Convert.ChangeType(y, Enum.GetUnderlyingType(y.GetType())) : y;

            return objX.Equals(objY);
        }

        /// <summary>
        /// Hashes an enum by its underlying value, so it lands in the same bucket as the matching
        /// plain number.
        /// </summary>
        public int GetHashCode(object obj) => obj.GetType().IsEnum ? ((Enum)obj).CastToUnderlyingType().GetHashCode() :
                                                                     obj.GetHashCode();
    }
}
namespace LANTAVEX.Packets.Helper
{
    class LANTAVEXHelperV1
    {
    }
}
