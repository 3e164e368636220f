using LANTAVEX.IO.Hierarchy.Entries;

namespace LANTAVEX.IO.Hierarchy
{
    /// <summary>
    /// Предоставляет представление иерархии элементов контейнера (файла).
    /// </summary>
    public interface IFileHierarchy
    {

        /// <summary>
        /// Режим открытия.
        /// </summary>
        OpenMode Mode
        {
            get;
        }

        /// <summary>
        /// Top folder of the container; paths are resolved from here.
        /// </summary>
        IFolderEntry Root
        {
            get;
        }

        /// <summary>
        /// Copies this container's contents into the given hierarchy.
        /// </summary>
        void Convert(IFileHierarchy destHierarchy);

        IEntry GetEntry(string path);

        /// <summary>
        /// Закрывает контейнер, завершает все незавершенные операции.
        /// </summary>
        void Close();

        /// <summary>
        /// Удяляет контейнер.
        /// </summary>
        void Delete(); 
    }
}
