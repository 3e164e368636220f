namespace LANTAVEX.IO.Hierarchy
{
    /// <summary>
    /// Предоставляет набор констант, определяющих режим чтения данных контейнером.
    /// </summary>

    public enum OpenMode
    {

        /// <summary>
        /// Открытие контейнера только для чтения.
        /// </summary>
        Read,


        /// <summary>
        /// Открытие контейнера для чтения и записи.
        /// </summary>
        ReadWrite
    }
}
