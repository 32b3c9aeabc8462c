/*
 * Reads and writes a cache index as compact JSON of the form
 * {"v":version,"e":[{"m":method,"u":url,"f":filename},...]}. The JsonConverter attribute sends
 * Json.NET serialization of CacheIndex through the hand-written ParseJson and ToJson, so the
 * one-letter property names and token-by-token parsing apply to all conversions. Parsing fails as
 * a whole by returning null rather than throwing on malformed input. Each Entry object is parsed
 * and written by its own methods, called from the index's array loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace IxveZa
{
    // Represents an index file.
    [JsonConverter(typeof(CacheIndex.JsonConverter))]
    public class CacheIndex
    {
        [JsonProperty(PropertyName = "v")]
        public int CurrentVersion;
        [JsonProperty(PropertyName = "e")]
        public List<Entry> Entries;

        public static CacheIndex Create(int version)
        {
            return new CacheIndex() { CurrentVersion = version, Entries = new List<Entry>() };
        }

        /// <summary>
        /// Accepts a reader that has not yet read a token or one already positioned at the opening
        /// brace. It returns the index only on reaching the matching EndObject; if the stream ends
        /// first, or a "v" or "e" value is invalid, it returns null. Entries stays null when the
        /// JSON has no "e" property.
        /// </summary>
        public static CacheIndex ParseJson(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.None)
            {
                if (!reader.Read())
                    return null;
            }

            if (reader.TokenType != JsonToken.StartObject)
                return null;

            var index = new CacheIndex();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.EndObject:
                        return index;
                    case JsonToken.PropertyName:
                        switch (reader.Value.ToString())
                        {
                            case "v":
                                // The version is taken from the value's string form, so both 3 and
                                // "3" parse as version 3.
                                if (!reader.Read() || !int.TryParse(reader.Value.ToString(), out index.CurrentVersion))
                                    return null;
                                break;
                            case "e":
                                if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                                    return null;

                                index.Entries = new List<Entry>();

                                // Each element is parsed by Entry.ParseJson starting at its
                                // StartObject token. An element that fails to parse stops the
                                // array loop, and the entries read before it are kept.
                                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                                {
                                    Entry entry = Entry.ParseJson(reader);
                                    if (entry == null)
                                        break;

                                    index.Entries.Add(entry);
                                }
                                break;
                        }
                        break;
                }
            }

            return null;
        }

        public static CacheIndex ParseJson(string json)
        {
            // The first token is read here, so the reader overload sees StartObject directly and
            // skips its own initial Read.
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                if (reader.Read() && reader.TokenType == JsonToken.StartObject)
                    return ParseJson(reader);
            }

            return null;
        }

        public void ToJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("v");
            writer.WriteValue(CurrentVersion);

            writer.WritePropertyName("e");
            writer.WriteStartArray();
            foreach (var entry in Entries)
            {
                entry.ToJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        public string ToJson()
        {
            // The writer is disposed before the builder is read so that buffered output is flushed
            // into it.
            var sb = new System.Text.StringBuilder();
            using (var sw = new System.IO.StringWriter(sb))
            using (var writer = new JsonTextWriter(sw))
            {
                ToJson(writer);
            }
            return sb.ToString();
        }

        public class Entry
        {
            public enum HttpMethod { NONE, DELETE, GET, POST, PUT }

            [JsonProperty(PropertyName = "m")]
            public HttpMethod Method;
            [JsonProperty(PropertyName = "u")]
            public string Url;
            [JsonProperty(PropertyName = "f")]
            public string Filename;

            /// <summary>
            /// Works the same way as the index parser. A missing or null "u" or "f" value rejects
            /// the whole entry. Any field that is absent keeps its default: NONE for the method and
            /// null for the strings.
            /// </summary>
            public static Entry ParseJson(JsonReader reader)
            {
                if (reader.TokenType == JsonToken.None)
                {
                    if (!reader.Read())
                        return null;
                }

                if (reader.TokenType != JsonToken.StartObject)
                    return null;

                var entry = new Entry();

                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.EndObject:
                            return entry;
                        case JsonToken.PropertyName:
                            switch (reader.Value.ToString())
                            {
                                case "m":
                                    // Enum.TryParse accepts either a member name or a number. For
                                    // example, both "GET" and "2" give GET, because NONE is 0 and
                                    // DELETE is 1.
                                    if (!reader.Read() || !Enum.TryParse(reader.Value.ToString(), out entry.Method))
                                        return null;
                                    break;
                                case "u":
                                    if (!reader.Read() || reader.Value == null)
                                        return null;

                                    entry.Url = reader.Value.ToString();
                                    break;
                                case "f":
                                    if (!reader.Read() || reader.Value == null)
                                        return null;

                                    entry.Filename = reader.Value.ToString();
                                    break;
                            }
                            break;
                    }
                }

                return null;
            }

            public void ToJson(JsonWriter writer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("m");
                writer.WriteValue(Method);
                writer.WritePropertyName("u");
                writer.WriteValue(Url);
                writer.WritePropertyName("f");
                writer.WriteValue(Filename);
                writer.WriteEndObject();
            }
        }

        public class JsonConverter : Newtonsoft.Json.JsonConverter
        {
            /// <summary>
            /// The value must be a CacheIndex. CanConvert restricts this converter to that type.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var index = value as CacheIndex;
                index.ToJson(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Reuses the reader overload, so malformed JSON deserializes to null instead of
                // raising an error.
                return ParseJson(reader);
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(CacheIndex);
            }
        }
    }
}
