using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace LANTAVEX.Packets.Attributes
{
    /// <summary>
    /// Атрибут, применяемый к членам (полям и свойствам) пакетов. Применяется только к тем полям и свойствам пакетов, которые необходимо сериализовать.
    /// </summary>
    public class PacketFieldAttribute : Attribute
    {

        #region Свойства

        /// <summary>
        /// Уровень вложенности, на котором этот атрибут был определен.
        /// </summary>
        public int InheritanceLevel { get; private set; }
        /// <summary>
        /// Последовательность размещения в памяти (аналогично StructLayout)
        /// </summary>
        public int Order { get; }
        /// <summary>
        /// Информация для сериализуемого поля.
        /// </summary>
        public MemberInfo MemberInfo { get; private set; }
        /// <summary>
        /// Тип сериализуемого поля.
        /// </summary>
        public Type FieldType { get; private set; }
        /// <summary>
        /// Смещение поля от начала экземпляра пакета в байтах (аналогично StructLayout).
        /// </summary>
        public int Offset { get; internal set; }
        /// <summary>
        /// Размер поля в байтах.
        /// </summary>
        public int ByteLength { get; private set; }
        /// <summary>
        /// Длина массива.
        /// </summary>
        public int Length { get; }
        /// <summary>
        /// Содержит кодировку для строк.
        /// </summary>
        public Encoding StringEncoding { get; }
        #endregion

        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса PacketFieldAttribute.
        /// </summary>
        /// <param name="order">Определяет последовательность размещения в памяти (аналогично StructLayout).</param>
        /// <param name="length">Длина массива или строки.
        /// Значение -1 (задано по умолчанию) для строки соответствует строке произвольной длины,
        /// если длина не задана для массива, то будет сгенерирован InvalidLengthAttributeException</param>
        public PacketFieldAttribute(int order, int length = -1)
        {
            // Length -1 means unsized. A string is then variable-length, and GetTypeSize returns
            // -1 for an array as well.
            Order = order;
            Length = length;
        }
        /// <summary>
        /// Инициализирует новый экземпляр класса PacketFieldAttribute.
        /// </summary>
        /// <param name="order">Определяет последовательность размещения в памяти (аналогично StructLayout).</param>
        /// <param name="encodingName">Название кодировки.</param>
        public PacketFieldAttribute(int order, Encodings encodingName)
        {
            // This constructor leaves Length at 0, while the other one leaves StringEncoding null.
            Order = order;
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
                    // Other values throw as soon as the attribute is instantiated, which happens
                    // when it is read through reflection.
                    throw new NotSupportedException("Кодировка не поддерживается");
            }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Инициализация контракта
        /// </summary>
        /// <param name="memInfo"></param>
        /// <param name="inheritanceLevel"></param>
        public void Initialize(MemberInfo memInfo, int inheritanceLevel)
        {
            // Initialize must run before FieldType or ByteLength are read. The type is resolved
            // first because the size depends on it.
            MemberInfo = memInfo;
            InheritanceLevel = inheritanceLevel;
            // Members other than fields and properties yield a null type, and GetTypeSize then
            // throws on t.IsArray.
            FieldType = GetMemberInfoType(MemberInfo);
            ByteLength = GetTypeSize(FieldType, Length);
        }
        /// <summary>
        /// Возвращает длину данного типа, хранящегося в памяти.
        /// </summary>
        /// <param name="t">Тип, размер памяти которого необходимо определить.</param>
        /// <param name="length">Длина случайного массива или строки. Если параметр равен -1, он игнорируется.</param>
        /// <returns></returns>
        public static int GetTypeSize(Type t, int length = -1)
        {
            // Strings are always variable-length (-1); Length does not give them a fixed size.
            if (t == typeof(string)) // строка
                return -1;
            if (t.IsArray) // массив
            {
                // The size is element size times count: an int[] with length 4 takes 4 × 4 = 16
                // bytes.
                return length == -1 ? -1 : Marshal.SizeOf(t.GetElementType()) * length;
            }
            // An enum takes the size of its underlying type, so an enum based on byte takes 1.
            if (t.IsEnum) // перечисление
                t = Enum.GetUnderlyingType(t);
            // Marshal.SizeOf reports 4 for bool, but packets store it in a single byte.
            if (t == typeof(bool)) // из-за особенностей memcpy
                return 1;
            // Marshal.SizeOf throws ArgumentException for types it cannot marshal.
            return Marshal.SizeOf(t); // остальные типы
        }
        /// <summary>
        /// Приватный метод для определения типа поля или свойства.
        /// </summary>
        /// <param name="memInfo"></param>
        /// <returns></returns>
        private Type GetMemberInfoType(MemberInfo memInfo)
        {
            Type t = null;
            if (memInfo is FieldInfo)
                t = (memInfo as FieldInfo).FieldType;
            else if (memInfo is PropertyInfo)
                t = (memInfo as PropertyInfo).PropertyType;
            return t;
        }
        /// <summary>
        /// Возвращает строковое представление объекта с учетом контекста.
        /// </summary>
        /// <returns>Строковое представление объекта с учетом контекста.</returns>
        public override string ToString()
        {
            // Before Initialize, MemberInfo is null and the base text is returned.
            return MemberInfo != null
                       ? MemberInfo.Name + " (Offset: " + Offset + ", ByteLength: " + ByteLength
                       : base.ToString();
        }
        #endregion
    }
}
