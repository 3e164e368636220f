namespace LANTAVEX.IO.Hierarchy.Entries
{
    /// <summary>
    /// Common members of files and folders in a container hierarchy.
    /// </summary>
    public partial interface IEntry
    {
        /// <summary>
        /// Имя данного элемента.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Location of the entry inside the container.
        /// </summary>
        string Path
        {
            get;
        }

        /// <summary>
        /// Папка - владелец данного элемента.
        /// </summary>
        IFolderEntry Parent
        {
            get;
        }

        /// <summary>
        /// Mode the entry was opened with. Writes are expected only under ReadWrite.
        /// </summary>
        OpenMode Mode
        {
            get;
        }

        /// <summary>
        /// Закрыть данный элемент.
        /// </summary>
        void Close();

        /// <summary>
        /// Удалить данный элемент.
        /// </summary>
        void Delete();

    }
}
