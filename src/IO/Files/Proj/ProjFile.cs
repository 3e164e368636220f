/*
 * Keeps a project in a file hierarchy whose Main.json entry holds the serialized ProjFile: its X
 * type, detailed info and the paths of its entries. Open deserializes that entry and Create builds
 * a new hierarchy. Both then call Initialize, which binds the hierarchy and reopens each listed
 * path as a ProjectEntry. Point streams are built by reflection as generic collections over the
 * requested Y type and registered by name in Entries. Close must be called for anything to
 * persist: in ReadWrite mode it rebuilds EntriesPaths from Entries and writes Main.json, then it
 * closes the entries and the hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LANTAVEX.IO.Files.Proj.Entries;
using LANTAVEX.IO.Hierarchy;
using LANTAVEX.IO.Hierarchy.Entries;
using LANTAVEX.IO.Streams;
using LANTAVEX.Serialization.Json;
using Newtonsoft.Json;

namespace LANTAVEX.IO.Files.Proj {
    [DataContract]
    public class ProjFile {
        public const string Extension = ".proj";

        private const string MainFileName = "Main.json";

        private IFileEntry _mainFile;

        public IFileHierarchy Hierarchy { get; private set; }

        /// <summary>
        /// This list is rebuilt from Entries only in Close. Between Open and Close it still holds
        /// the paths read from disk, not the entries added since.
        /// </summary>
        [DataMember] public List<string> EntriesPaths { get; } = new List<string>();

        /// <summary>
        /// Entries are keyed by entry name and are not serialized. They are rebuilt from
        /// EntriesPaths each time Initialize runs.
        /// </summary>
        public Dictionary<string, ProjectEntry> Entries { get; } = new Dictionary<string, ProjectEntry>();

        [DataMember]
        public Type XType { get; private set; }

        [DataMember]
        [JsonConverter(typeof(DictionaryWithUnitsConverter))]
        public Dictionary<string, object> DetailedInfo { get; private set; } = new Dictionary<string, object>();

        public static ProjFile Open(string filePath, OpenMode mode) {
            FileHierarchy hierarchy = FileHierarchy.Open(filePath, mode);
            IFileEntry mainFile = (IFileEntry) hierarchy.GetEntry(MainFileName);

            ProjFile projFile = (ProjFile) JsonHelper.Deserialize(mainFile);
            projFile.Initialize(hierarchy, mainFile);

            return projFile;
        }

        public static ProjFile Create(string filePath, Type xType) {
            CommonFileHierarchy hierarchy = FileHierarchy.Create<CommonFileHierarchy>(filePath);
            IFileEntry mainFile = hierarchy.Root.CreateFile(MainFileName);

            ProjFile projFile = new ProjFile(xType);
            projFile.Initialize(hierarchy, mainFile);

            return projFile;
        }

        private ProjFile(Type xType) : this() {
            this.XType = xType;
        }

        private ProjFile() { }

        private void Initialize(IFileHierarchy hierarchy, IFileEntry mainFile) {
            Hierarchy = hierarchy;
            _mainFile = mainFile;

            // Each stored path is searched for in the whole hierarchy. Two reopened entries with
            // the same name make Add throw.
            foreach(string path in EntriesPaths) {
                IFileEntry fileEntry = (IFileEntry) Hierarchy.GetEntry(path);
                Add(ProjectEntry.Open(fileEntry));
            }
        }

        public IPointStream AddPointStreamIfNotExists(string name, Type yType, double? xStep = null)
        {
            // If the name is taken by a point stream, that stream is returned. If the name belongs
            // to any other kind of entry, the call throws rather than replacing it.
            if (Entries.TryGetValue(name, out var projectEntry))
            {
                if (projectEntry is IPointStream pointStream) return pointStream;
                throw new InvalidOperationException();
            }

            // A non-null step selects a regular stream. For example, xStep 0.5 with yType double
            // creates RegularPointCollection<double> with step 0.5; a null step creates a plain
            // PointCollection<double>.
            if (xStep != null) return AddRegularPointStream(name, xStep.Value, yType);
            else               return          AddPointStream(name,           yType);
        }

        public IRegularPointStream AddRegularPointStream(string name, double xStep, Type yType) {
            Type typedRegularPointCollection = typeof(RegularPointCollection<>).MakeGenericType(yType);
            // The generic type needs a constructor taking the root folder, the name and the step.
            // The instance must derive from ProjectEntry and also implement IRegularPointStream,
            // or a cast fails.
            ProjectEntry pointCollection = (ProjectEntry) Activator.CreateInstance(typedRegularPointCollection, Hierarchy.Root, name, xStep);

            Add(pointCollection);

            return (IRegularPointStream) pointCollection;
        }

        public IPointStream AddPointStream(string name, Type yType) {
            Type typedPointCollection = typeof(PointCollection<>).MakeGenericType(yType);
            ProjectEntry pointCollection = (ProjectEntry) Activator.CreateInstance(typedPointCollection, Hierarchy.Root, name);

            Add(pointCollection);

            return (IPointStream) pointCollection;
        }

        /// <summary>
        /// Names are unique within the project. A second entry with the same name throws
        /// InvalidOperationException instead of overwriting the first.
        /// </summary>
        public void Add(ProjectEntry entry) {
            if(Entries.ContainsKey(entry.Name))
                throw new InvalidOperationException();

            Entries[entry.Name] = entry;
        }

        public void Close() {
            switch(Hierarchy.Mode) {
                case OpenMode.ReadWrite:
                    // Paths are collected from the live entries, so streams added since Open are
                    // listed in Main.json before this object is serialized.
                    EntriesPaths.Clear();

                    foreach(ProjectEntry entry in Entries.Values)
                        EntriesPaths.Add(entry.UnderlyingFile.Path);

                    JsonHelper.Serialize(this, _mainFile);

                    break;
            }

            // Entries are closed in every mode, and they are closed before the hierarchy, because
            // the hierarchy's own Close writes its layout and releases the main file.
            foreach(ProjectEntry entry in Entries.Values)
                entry.Close();

            Hierarchy.Close();
        }

        /// <summary>
        /// This removes the hierarchy and its files without serializing this object or closing the
        /// ProjectEntry objects held in Entries.
        /// </summary>
        public void Delete() {
            Hierarchy.Delete();
        }
    }
}
