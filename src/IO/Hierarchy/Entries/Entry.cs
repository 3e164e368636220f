/*
 * Defines the base for hierarchy entries: a name, a parent folder, the owning hierarchy and an
 * open mode. Entries created in code start in ReadWrite mode. Deserialized entries receive these
 * links later through the internal Initialize, which then runs the subclass setup.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LANTAVEX.IO.Hierarchy.Entries {
    public partial interface IEntry : ISaveItem {
        IFileHierarchy  Hierarchy { get; }
    }

    [DataContract]
    public abstract class Entry : IEntry {
        public const string PathSeparator = "\\";

        [DataMember] public string       Name   { get; private set; }
        /// <summary>
        /// Path joins the names from this entry up to, but not including, the parentless root. For
        /// example, file b in folder a under the root gives a\b, and the root itself gives an empty
        /// string.
        /// </summary>
        public string Path { get {
            List<string> parts = new List<string>();

            for(IEntry entry = this; entry.Parent != null; entry = entry.Parent) {
                parts.Add(entry.Name);
            }

            parts.Reverse();

            return string.Join(PathSeparator, parts);
        } }
        public IFolderEntry    Parent    { get; private set; }
        public IFileHierarchy  Hierarchy { get; private set; }
        public OpenMode        Mode      { get; private set; }

        protected abstract void Initialize();

        public abstract void Close();

        protected Entry() { }

        protected Entry(string name, IFolderEntry parent, IFileHierarchy hierarchy) {
            Name      = name;
            Parent    = parent;
            Hierarchy = hierarchy;

            Mode = OpenMode.ReadWrite;
        }

        internal void Initialize(IFolderEntry parent, IFileHierarchy hierarchy, OpenMode mode) {
            Parent    = parent;
            Hierarchy = hierarchy;
            Mode      = mode;

            Initialize();
        }

        public virtual void Delete() {
            // The entry is removed from its parent's list before it is closed. The root has no
            // parent, so it is only closed.
            Parent?.Entries.Remove(this);
            Close();
        }

        public override string ToString() {
            return Path;
        }
    }
}
