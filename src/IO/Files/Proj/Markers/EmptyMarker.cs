/*
 * Implements a table marker that carries nothing. Its title, description, table header and table
 * values are all empty, and the only state it keeps is the settable IsCheck flag.
 */
using System.Collections.Generic;
using LANTAVEX.Serialization;

namespace LANTAVEX.IO.Files.Proj.Markers {
    public class EmptyMarker : ITableMarker {
        /// <summary>
        /// This is the only serialized member, at index 0, so the marker's body is one byte. No
        /// method of this class reads or writes it.
        /// </summary>
        [SerializableField(0, 0, true)]
        private byte _emptyByte;

        public bool IsCheck { get; set; }

        /// <summary>
        /// An empty marker has no title and no description.
        /// </summary>
        public bool IsTitleVisible => false;

        public string Title => string.Empty;

        public string GetMarkerDescription() {
            return string.Empty;
        }
        
        public IList<string> GetTableHeader() {
            return new string[0];
        }

        public IList<object> GetTableValues() {
            return new object[0];
        }
    }
}
