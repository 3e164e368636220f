namespace LANTAVEX.IO.Files
{
    /// <summary>
    /// Предоставляет набор расширений для различного типа файлов.
    /// </summary>
    public static class FileExtensions
    {

        /// <summary>
        /// Проектный файл.
        /// </summary>
        public const string Project = ".proj";

        /// <summary>
        /// Байнарный файл (Поток настроек +Данные).
        /// </summary>
        public const string Binary = ".bin";

        /// <summary>
        /// Файл - хранилище файлов (основной формат хранения данных проетка).
        /// </summary>
        public const string Storage = ".stor";

        /// <summary>
        /// Для совместимости старых версий
        /// </summary>
        public const string StorageOld = ".storold";

        /// <summary>
        /// Файл - настроек
        /// </summary>
        public const string Json = ".json";

        /// <summary>
        /// Данные устройства
        /// </summary>
        public const string ChData = ".chdata";
    }
}
