/*
 * Converts objects to and from indented UTF-8 JSON using one settings object that the static
 * constructor builds once. Every write path ends in Serialize(object), and every read path (file
 * entry, path or byte range) wraps its source in a stream and ends in Deserialize(Stream), so all
 * of them share the same converters and type rules. Each object carries a "$type" name, and the
 * nested binder accepts only types from this library's own assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LANTAVEX.Serialization.Json;
using LANTAVEX.IO.Hierarchy.Entries;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnitsNet.Serialization.JsonNet;

namespace LANTAVEX.IO
{
    /// <summary>
    /// Новый помощник для работы с JSON
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Настройки сериализации
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings;

        static JsonHelper()
        {
            // TypeNameHandling.Objects writes a "$type" property for every object and obeys it
            // when reading, which is why the binder below is attached.
            // AllowNonPublicDefaultConstructor lets types whose only parameterless constructor is
            // private be rebuilt.
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                TypeNameHandling = TypeNameHandling.Objects,
                SerializationBinder = new LibraryTypesBinder()
            };

            // The UnitsNet and enum converters apply in both directions, so files written here can
            // only be read back with the same two converters.
            _jsonSerializerSettings.Converters.Add(new UnitsNetJsonConverter());
            _jsonSerializerSettings.Converters.Add(new EnumJsonConverter());
        }

        public static byte[] Serialize(object o)
        {
            byte[] buffer;
            using (var ms = new MemoryStream())
            {
                // The writer must be disposed before ToArray so that its buffered text is flushed
                // into ms. MemoryStream.ToArray still works after the writer has closed ms.
                using (var sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    var js = JsonSerializer.Create(_jsonSerializerSettings);
                    js.Serialize(sw, o);
                }
                buffer = ms.ToArray();
            }
            return buffer;
        }

        /// <summary>
        /// Passing typeof(object) lets the "$type" names decide what gets built. Disposing the
        /// reader also closes the stream the caller passed in.
        /// </summary>
        public static object Deserialize(Stream s)
        {
            using (var sr = new StreamReader(s, Encoding.UTF8))
            {
                var js = JsonSerializer.Create(_jsonSerializerSettings);
                return js.Deserialize(sr, typeof(object));
            }
        }

        public static void Serialize(object o, IFileEntry outputFile)
        {
            byte[] buffer = Serialize(o);
            outputFile.Write(0, buffer, 0, buffer.Length);
        }

        public static object Deserialize(IFileEntry fileEntry)
        {
            byte[] buffer = fileEntry.ReadAll();
            return Deserialize(buffer, 0, buffer.Length);
        }

        public static object Deserialize(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
                return Deserialize(fs);
        }

        public static object Deserialize(byte[] buffer, int offset, int length)
        {
            using (var ms = new MemoryStream(buffer, offset, length))
                return Deserialize(ms);
        }

        /// <summary>
        /// Lets "$type" name only this library's own types, so a file cannot choose which other
        /// types get created.
        /// </summary>
        private class LibraryTypesBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// Base resolution runs first. The resolved type is then rejected unless it comes from
            /// the same assembly as JsonHelper, and the exception aborts the whole Deserialize
            /// call.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (type.Assembly != typeof(JsonHelper).Assembly)
                    throw new JsonSerializationException($"Тип \"{typeName}\" не может быть прочитан из файла.");
                return type;
            }
        }
    }
}
