namespace LANTAVEX.IO.Files.Proj.Markers
{
    /// <summary>
    /// Предоставляет базовые методы для маркера.
    /// </summary>
    public interface IMarker
    {
        /// <summary>
        /// Является ли маркер текущим.
        /// </summary>
        bool IsCheck
        {
            // Settable because callers switch which marker is current.
            get;
            set;
        }

        /// <summary>
        /// Указывает нужно ли отображать заголовок.
        /// </summary>
        bool IsTitleVisible
        {
            get;
        }

        /// <summary>
        /// Заголовок маркера.
        /// </summary>
        string Title
        {
            get;
        }


        /// <summary>
        /// Возвращает строку с характеристикой файла.
        /// </summary>
        string GetMarkerDescription();
    }
}
