/*
 * Base class for project entries saved as a JSON file. Open deserializes the object from the file
 * and then calls Initialize, so subclasses can attach their other files. Close writes the object
 * back only when the file is open for read and write. The constructor taking a folder and name
 * creates the JSON file itself.
 */
using System;
using System.IO;
using LANTAVEX.IO.Files.Converters;
using LANTAVEX.IO.Hierarchy;
using LANTAVEX.IO.Hierarchy.Entries;
using LANTAVEX.Serialization;

namespace LANTAVEX.IO.Files.Proj.Entries
{
    public abstract class ProjectEntry
    {
        #region Properties

        public IFileEntry UnderlyingFile { get; private set; }
        public string Name => Path.GetFileNameWithoutExtension(UnderlyingFile.Name);

        #endregion

        #region Methods

        public static ProjectEntry CreatePointCollection(IFolderEntry folder, string name, double xStep, Type yType)
        {
            // Builds a RegularPointCollection of the given Y type through reflection, calling its
            // folder, name and xStep constructor.
            var type = typeof(RegularPointCollection<>).MakeGenericType(yType);
            return (ProjectEntry)Activator.CreateInstance(type, folder, name, xStep);
        }

        #endregion

        #region Constructors

        protected ProjectEntry() { }
        protected ProjectEntry(IFileEntry underlyingFile)
        {
            UnderlyingFile = underlyingFile;
        }

        /// <summary>
        /// Any extension on name is replaced with the JSON one.
        /// </summary>
        protected ProjectEntry(IFolderEntry folder, string name) : this(folder.CreateFile(Path.ChangeExtension(name, FileExtensions.Json)))
        {

        }

        #endregion

        protected virtual void Initialize(IFileEntry underlyingFile)
        {
            UnderlyingFile = underlyingFile;
        }

        public static ProjectEntry Open(IFileEntry file)
        {
            var collection = (ProjectEntry)JsonHelper.Deserialize(file);
            collection.Initialize(file);
            return collection;
        }

        public virtual void Close()
        {
            if (UnderlyingFile.Mode == OpenMode.ReadWrite)
                JsonHelper.Serialize(this, UnderlyingFile);
        }
    }
}
