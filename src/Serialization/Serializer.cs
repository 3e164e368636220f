using LANTAVEX.Extensions;
using LANTAVEX.Packets;
using LANTAVEX.Serialization.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LANTAVEX.Serialization
{
    public static class Serializer
    {
        /// <summary>
        /// Keyed by the type itself, so types with the same name from different assemblies keep
        /// their own entries. Under a race, GetOrAdd may build an info more than once, but it keeps only one.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, SerializableObjectInfo> SerializableObjectInfos = new ConcurrentDictionary<Type, SerializableObjectInfo>();

        public static SerializableObjectInfo GetInfo<T>() where T : ISerializable
        {
            return GetInfo(typeof(T));
        }

        public static SerializableObjectInfo GetInfo(Type t)
        {
            if (!typeof(ISerializable).IsAssignableFrom(t))
                throw new Exception($"Type ({t}) is not implement ISerializable interface.");

            SerializableObjectInfo result;

            try
            {
                // Layout errors from the SerializableObjectInfo constructor are wrapped here, with
                // the inner exception kept.
                result = SerializableObjectInfos.GetOrAdd(t, s => new SerializableObjectInfo(t));
            }
            catch (Exception ex)
            {
                throw new Exception($"Type ({t}) is not serializable.", ex);
            }

            return result;
        }

        public static void Serialize(ISerializable o, Stream outputStream)
        {
            byte[] buffer = Serialize(o);
            outputStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Сериализация объекта.
        /// </summary>
        /// <param name="o">Объект для сериализации.</param>
        /// <returns>Сериализованный в байтовый массив объект.</returns>
        public static byte[] Serialize(ISerializable o)
        {
            // Types that serialize themselves skip the attribute-driven layout entirely.
            if (o is ISelfSerializable)
                return ((ISelfSerializable) o).Serialize();
            SerializableObjectInfo info = GetInfo(o.GetType());

            List<byte[]> arrays = new List<byte[]>();
            int totalLength = 0;
            foreach (var attr in info.Fields)
            {
                // The fields are written end to end in layout order, with no length prefixes.
                // Because of this, reading a variable-length last field depends on the caller
                // supplying the total length.
                byte[] bytes = GetField(o, attr);
                arrays.Add(bytes);
                totalLength += bytes.Length;
            }
                

            byte[] result = new byte[totalLength];
            int offset = 0;
            foreach (byte[] block in arrays)
            {
                Buffer.BlockCopy(block, 0, result, offset, block.Length);
                offset += block.Length;
            }
            return result;
        }

        /// <summary>
        /// Десериализация объекта из потока. В общем случае десериализация одного сериализованного объекта
        /// происходит в сторону конца потока, т.е. чем правее объект выкодится потоком, тем правее в потоке
        /// расположен его сериализованный массив байтов. Если же требуется выбрать объект, сериализованный
        /// массив которого расположен в потоке левее, его можно сдвинуть в поток обратным перемещением
        /// в потоке по переданному количеству байтов.
        /// </summary>
        /// <typeparam name="T">Тип для десериализации</typeparam>
        /// <param name="inputStream">Входной поток.</param>
        /// <param name="length">Размер передаваемых данных, byte.</param>
        /// <param name="reverseDirection">Сериализовать объект, смещенный от конца потока влево, в момент, когда 
        /// вывод в поток уже выполнен. Если <paramref name="reverseDirection"/> передается <c>false</c>, оба потока
        /// остаются в том же месте, в котором находились после вывода сериализованного объекта, в направлении к 
        /// началу потока. Если true, входной поток сдвинут влево на требуемое количество байтов.</param>
        /// <returns>Десериализованный объект.</returns>
        public static T Deserialize<T>(Stream inputStream, bool reverseDirection = false, int length = 0) where T : ISerializable
        {
            return (T) Deserialize(inputStream, typeof(T), reverseDirection, length);
        }

        public static ISerializable Deserialize(Stream inputStream, Type destType, bool reverseDirection = false, int length = 0)
        {
            // Without an explicit length, only fixed-length types can be read, since there is no
            // other way to know how much of the stream belongs to them.
            if (length <= 0)
            {
                SerializableObjectInfo info = GetInfo(destType);

                if (!info.IsFixedLength)
                    throw new ArgumentException();

                length = info.MinByteLength;
            }

            byte[] buffer = reverseDirection ? inputStream.ReadBackExact(length) : inputStream.ReadExact(length);
            return Deserialize(buffer, 0, buffer.Length, destType);
        }

        /// <summary>
        /// Десериализация объекта из буфера.
        /// </summary>
        /// <typeparam name="T">Тип для десериализации</typeparam>
        /// <param name="buffer">Буфер байтов.</param>
        /// <param name="offset">Сдвиг от начала буфера.</param>
        /// <param name="length">Длина блока байтов, которую необходимо десериализовать.</param>
        /// <returns>Десериализованный объект.</returns>
        public static T Deserialize<T>(byte[] buffer, int offset, int length) where T : ISerializable
        {
            return (T) Deserialize(buffer, offset, length, typeof(T));
        }
        
        public static ISerializable Deserialize(byte[] buffer, int offset, int length, Type destType)
        {
            // The true flag allows a non-public parameterless constructor.
            object result = Activator.CreateInstance(destType, true);
            // Types that deserialize themselves skip the attribute-driven layout, as in Serialize.
            if (result is ISelfSerializable selfSerializable)
                return selfSerializable.Deserialize(buffer, offset, length);
            SerializableObjectInfo info = GetInfo(destType);
            // The block must fit in the buffer and be at least MinByteLength. Fixed-length types
            // must match it exactly. For example, MinByteLength 14 accepts only 14 if the type is
            // fixed, and 14 or more if it is not.
            if (!(buffer.Length >= offset + length && length >= info.MinByteLength) ||
                 info.IsFixedLength && info.MinByteLength != length)
            {
                string maxLength = info.IsFixedLength ? info.MinByteLength.ToString() : "∞";
                throw new InvalidLengthException($"Фактическая длина ({length}) не попадает в интервал [{info.MinByteLength}; {maxLength}]");
            }
            foreach (var attr in info.Fields)
            {
                SetField(result, attr, buffer, offset, length);
            }
            return (ISerializable) result;
        }
        
        private static void SetField(object o, SerializableFieldAttribute attr, byte[] buffer, int offset, int length)
        {
            int len;
            // A variable-length field is the last one, so it takes every byte from its offset to
            // the end of the block.
            if (!attr.IsFixedLength)
                len = length - attr.Offset;
            else
                len = attr.MinByteLength;
            object value = LANTAVEXHelper.FromByteArray(buffer, attr.Offset + offset, len, attr.FieldType, attr.StringEncoding);
            if (attr.MemberInfo is FieldInfo)
                (attr.MemberInfo as FieldInfo).SetValue(o, value);
            else if (attr.MemberInfo is PropertyInfo)
                (attr.MemberInfo as PropertyInfo).SetValue(o, value, null);
        }

        private static byte[] GetField(object o, SerializableFieldAttribute attr)
        {
            object value = null;

            if (attr.MemberInfo is FieldInfo)
                value = (attr.MemberInfo as FieldInfo).GetValue(o);
            else if (attr.MemberInfo is PropertyInfo)
                value = (attr.MemberInfo as PropertyInfo).GetValue(o, null);

            return LANTAVEXHelper.ToByteArray(value, attr.StringEncoding);
        }

        /// <summary>
        /// length is used only for arrays, where it is the element count. Strings report 0 because
        /// their size comes from the data.
        /// </summary>
        public static int GetTypeByteLength(Type t, int length = 0)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                case TypeCode.Char:
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                    throw new NotSupportedException();

                case TypeCode.Object:
                    if (t.IsArray)
                    {
                        if(length < 0)
                            throw new ArgumentException();
                        // An array's size is its element size times its count. A minArrayLength of
                        // 0 gives 0 bytes.
                        return GetTypeByteLength(t.GetElementType()) * length;
                    }
                    else if (typeof(ISerializable).IsAssignableFrom(t))
                        return GetInfo(t).MinByteLength;
                    else
                        throw new NotSupportedException();

                case TypeCode.Boolean:
                    return sizeof(byte);

                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                    // An enum goes through its underlying type, because Marshal.SizeOf does not
                    // accept enum types.
                    if(t.IsEnum)
                        t = Enum.GetUnderlyingType(t);
                    return Marshal.SizeOf(t);

                case TypeCode.String:
                    return 0;

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
