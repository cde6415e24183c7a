/*
 * Serializes objects with Json.NET through a resolver that adds each type's own non-public fields.
 * The byte-array overloads fix UTF-8 and the default serializer, while the reader and writer
 * overloads take any serializer. Loading fills an existing object instead of making one, so
 * members the JSON lacks keep their values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Common.SuiteTools
{
    /// <summary>
    /// Saves objects as UTF-8 JSON and loads JSON into existing objects.
    /// </summary>
    public static class JsonTools
    {
        public static JsonSerializer DefaultSerializer(JsonConverter[] extraConverters = null)
        {
            var serializer = new JsonSerializer { ContractResolver = new FieldContractResolver() };
            foreach (var converter in extraConverters ?? new JsonConverter[0])
                serializer.Converters.Add(converter);
            return serializer;
        }

        public static void Load(object target, byte[] data)
        {
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8))
                Load(target, reader, DefaultSerializer());
        }

        public static void Load(object target, TextReader reader, JsonSerializer serializer)
        {
            serializer.Populate(reader, target);
        }

        public static void Save(object source, out byte[] data)
        {
            using (var writer = new StringWriter())
            {
                Save(source, writer, DefaultSerializer());
                // GetBytes adds no byte order mark, and the reading overload accepts data with or
                // without one.
                data = Encoding.UTF8.GetBytes(writer.ToString());
            }
        }

        public static void Save(object source, TextWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, source);
        }

        /// <summary>
        /// Adds an object's own non-public fields to its public properties, so state behind
        /// read-only properties (such as a journal's Guid) survives a save and a load.
        /// </summary>
        class FieldContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = base.GetSerializableMembers(objectType);
                // Auto-property backing fields carry CompilerGeneratedAttribute and are left out,
                // since the property already covers them, and DeclaredOnly leaves out fields
                // declared in base classes. For example, JournalData yields m_createDate and
                // m_textData besides CreateDate and TextData, so each of those values is written
                // twice under two names.
                members.AddRange(objectType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsDefined(typeof(CompilerGeneratedAttribute), false)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // The default resolver would neither read nor write a private field lacking a
                // JsonProperty attribute.
                if (member is FieldInfo)
                    property.Readable = property.Writable = true;
                return property;
            }
        }
    }
}
