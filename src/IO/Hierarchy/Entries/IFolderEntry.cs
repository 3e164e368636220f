using System.Collections.Generic;

namespace LANTAVEX.IO.Hierarchy.Entries
{
    /// <summary>
    /// Предоставляет общие методы для контейнеров - папок.
    /// </summary>
    public partial interface IFolderEntry : IEntry
    {

        /// <summary>
        /// Содержимое папки.
        /// </summary>
        List<IEntry> Entries
        {
            get;
        }

        /// <summary>
        /// Creates a file in this folder and returns its entry.
        /// </summary>
        IFileEntry CreateFile(string fileName);

        IFolderEntry CreateFolder(string folderName);

        /// <summary>
        /// Проверяет наличие в папке элемента и возвращает его, в противном случае возвращает null;
        /// </summary>
        /// <param name="name">Путь до элемента.</param>
        /// <returns>Элемент.</returns>
        IEntry GetEntry(string name);
    }

}
