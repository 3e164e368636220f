/*
 * Backs a hierarchy file entry with a real file on disk, located at the hierarchy root path joined
 * with the entry path. Constructing a new entry creates or truncates the file. An entry restored
 * by deserialization opens its file in Initialize, with sharing set by the mode. Reads, writes,
 * inserts and appends all go through the private Seek, which skips a repeat seek to the end so
 * that back-to-back appends avoid extra stream seeks.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace LANTAVEX.IO.Hierarchy.Entries {
    [DataContract]
    public class CommonFileEntry : FileEntry {
        private FileStream _fileStream;

        private BufferedStream _bufferedStream;

        public override long Size => _stream.Length;
        
        private string FileSystemPath => System.IO.Path.Combine(((CommonFileHierarchy)Hierarchy).RootPath, base.Path);

        /// <summary>
        /// All reads, writes and seeks go through this property, which returns the file stream.
        /// </summary>
        private Stream _stream => _fileStream;
        /// <summary>
        /// These fields remember the last seek so that Seek can recognise two consecutive seeks to
        /// offset 0 from the end.
        /// </summary>
        private long _lastSeekPosition = 0;
        private SeekOrigin _lastSeekOrigin = SeekOrigin.Begin;

        
        private CommonFileEntry() : base() { }
        
        public CommonFileEntry(string name, IFolderEntry parent, IFileHierarchy hierarchy) : base(name, parent, hierarchy) {
            // FileMode.Create overwrites any existing file at this path, and FileShare.None keeps
            // other openers out while the entry is open.
            _fileStream = File.Open(FileSystemPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            _bufferedStream = new BufferedStream(_fileStream);
        }

        protected override void Initialize() {
            switch(Mode) {
                case OpenMode.Read:
                    // Read mode lets other readers share the file. ReadWrite mode below locks it
                    // exclusively.
                    _fileStream = File.Open(FileSystemPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    _bufferedStream = new BufferedStream(_fileStream);
                    break;
                case OpenMode.ReadWrite:
                    _fileStream = File.Open(FileSystemPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    _bufferedStream = new BufferedStream(_fileStream);
                    break;
                default: throw new NotSupportedException();
            }
        }

        public override int Read(long position, byte[] buffer, int offset, int length) {
            Seek(position, SeekOrigin.Begin);
            return _stream.Read(buffer, offset, length);
        }

        public override void Write(long position, byte[] buffer, int offset, int length) {
            Seek(position, SeekOrigin.Begin);
            _stream.Write(buffer, offset, length);
        }

        public override void Insert(long position, byte[] buffer, int offset, int length) {
            // Inserting shifts the tail right by length. With Size 10, position 4 and length 3,
            // bytes 4 to 9 are read and rewritten at 7 to 12, then the buffer fills 4 to 6. A
            // position at or past the end skips the shift. The whole tail is held in memory while
            // it moves.
            long remainingBytes = Size - position;
            if (remainingBytes > 0)
            {
                byte[] tempBuffer = new byte[remainingBytes];
                Read(position, tempBuffer);
                Write(position + length, tempBuffer);
            }
            Write(position, buffer, offset, length);
        }

        public override void Append(byte[] buffer, int offset, int length) {
            Seek(0, SeekOrigin.End);
            _stream.Write(buffer, offset, length);
        }

        public override void Close() {
            // Both fields are set to null after closing, so calling Close again, as Delete does
            // through base.Delete, does nothing.
            _bufferedStream?.Close();
            _bufferedStream = null;

            _fileStream?.Close();
            _fileStream = null;
        }
        
        public override void Delete() {
            base.Delete();
            // base.Delete has already closed the streams, so the file is no longer held open by
            // this entry when it is removed.
            File.Delete(FileSystemPath);
        }
        
        private void Seek(long position, SeekOrigin origin) 
        {
            // Only a seek to offset 0 from the end that follows the same seek is skipped. Any
            // Read, Write or Insert seeks from the beginning, which resets this condition.
            if (origin == SeekOrigin.End && 
                _lastSeekOrigin == SeekOrigin.End && 
                position == 0 && 
                _lastSeekPosition == 0)
            {
                return;
            }
            _stream.Seek(position, origin);
            _lastSeekPosition = position;
            _lastSeekOrigin = origin;
        }
    }
}
