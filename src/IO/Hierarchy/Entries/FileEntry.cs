/*
 * Declares the byte-level file operations as abstract members that take a position, buffer, offset
 * and length. It adds overloads that use a whole buffer, so subclasses only implement the ranged
 * forms.
 */
namespace LANTAVEX.IO.Hierarchy.Entries {
    public partial interface IFileEntry : IEntry {
    }

    public abstract class FileEntry : Entry, IFileEntry {
        public abstract long Size { get; }

        public abstract int  Read(long position, byte[] buffer, int offset, int length);
        public abstract void Write(long position, byte[] buffer, int offset, int length);
        public abstract void Insert(long position, byte[] buffer, int offset, int length);
        public abstract void Append(byte[] buffer, int offset, int length);

        public int Read(long position, byte[] buffer) {
            return Read(position, buffer, 0, buffer.Length);
        }

        public void Write(long position, byte[] buffer) {
            Write(position, buffer, 0, buffer.Length);
        }

        public void Insert(long position, byte[] buffer) {
            Insert(position, buffer, 0, buffer.Length);
        }

        public void Append(byte[] buffer) {
            Append(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// ReadAll allocates Size bytes and issues a single Read from position 0 to fill them. This
        /// needs Size to fit in an array.
        /// </summary>
        public virtual byte[] ReadAll() {
            byte[] buffer = new byte[Size];
            Read(0, buffer, 0, buffer.Length);
            return buffer;
        }
        
        protected FileEntry()                                                          : base() { }
        protected FileEntry(string name, IFolderEntry parent, IFileHierarchy hierarchy) : base(name, parent, hierarchy) { }
    }
}
