namespace LANTAVEX.IO.Hierarchy.Entries
{
    /// <summary>
    /// Предоставляет различные методы для работы с файлом.
    /// </summary>

    public partial interface IFileEntry : IEntry
    {

        /// <summary>
        /// Размер данных в файле.
        /// </summary>
        long Size
        {
            // Size is a long, so files can exceed the range of int.
            get;
        }


        /// <summary>
        /// Читает часть данных хранилища и возвращает результат.
        /// </summary>
        /// <param name="position">Указатель на позицию, с которой следует прочитать данные.</param>
        /// <param name="buffer">Буффер, в который следует записать данные.</param>
        /// <param name="offset">Отступ в буффере, с которого следует читать данные..</param>
        /// <param name="length">Длинна данных.</param>
        int Read(long position, byte[] buffer, int offset, int length);


        /// <summary>
        /// Читает часть данных хранилища и возвращает результат.
        /// </summary>
        /// <param name="position">Указатель на позицию, с которой следует прочитать данные.</param>
        /// <param name="buffer">Буффер, в который следует записать данные.</param>
        int Read(long position, byte[] buffer);


        /// <summary>
        /// Читает весь файл и возвращает результат.
        /// </summary>
        byte[] ReadAll();


        /// <summary>
        /// Записывает данные в хранилище с зашиной указателя (файл перезаписывается).
        /// </summary>
        /// <param name="position">Указатель на позицию, с которой следует записать данные.</param>
        /// <param name="buffer">Буффер, с которого следует записать в хранилище данные.</param>
        /// <param name="offset">Отступ в буффере, с которого следует записать данные.</param>
        /// <param name="length">Длинна данных.</param>
        void Write(long position, byte[] buffer, int offset, int length);

        /// <summary>
        /// Writes the whole buffer at the given position.
        /// </summary>
        void Write(long position, byte[] buffer);

        /// <summary>
        /// Places the data at the given position; its name sets it apart from Write, which
        /// overwrites.
        /// </summary>
        void Insert(long position, byte[] buffer, int offset, int length);
        void Insert(long position, byte[] buffer);


        /// <summary>
        /// Добавляет данные в конец файла
        /// </summary>
        /// <param name="buffer">Добавляемые данные</param>
        void Append(byte[] buffer, int offset, int length);
        void Append(byte[] buffer);
    }
}
