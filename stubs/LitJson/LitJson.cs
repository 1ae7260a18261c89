// Stand-in for LitJson, as the Unity build the game was written against (JsonData, JsonMapper,
// JsonWriter, JsonType). Why: the game casts JsonData numbers with (float) and (double) whether
// the JSON held 75 or 0.85, which that build allowed; the NuGet LitJson has no float conversion
// and no cross-kind numeric conversions, and a conversion operator cannot be added from outside.
// Working replacement, written from the game's callers; parsing, writing and typed mapping are handed on
// to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using Newtonsoft.Json;

namespace LitJson
{
    /// <summary>
    /// JsonData holds one JSON value as a tagged union: type picks which of num, dbl, flag, str,
    /// items or fields is live, and an object keeps its keys in insertion order in order beside
    /// fields. A new instance has type None and becomes an object or an array on its first keyed or
    /// indexed use. JsonMapper.ToObject reads text with Newtonsoft's JsonTextReader into
    /// JsonData.Read, ToJson writes the tree back out, and typed mapping goes straight to
    /// JsonConvert.
    /// </summary>
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public class JsonData : IDictionary
    {
        JsonType type;
        long num;          // Int and Long
        double dbl;        // Double
        bool flag;         // Boolean
        string str;        // String
        List<JsonData> items;                  // Array
        Dictionary<string, JsonData> fields;   // Object
        List<string> order;                    // Object keys in insertion order

        JsonData() { }
        JsonData(bool value) { type = JsonType.Boolean; flag = value; }
        JsonData(int value) { type = JsonType.Int; num = value; }
        JsonData(long value) { type = JsonType.Long; num = value; }
        JsonData(double value) { type = JsonType.Double; dbl = value; }
        JsonData(string value) { type = JsonType.String; str = value; }

        public bool IsObject { get { return type == JsonType.Object; } }
        public bool IsString { get { return type == JsonType.String; } }
        public bool IsInt { get { return type == JsonType.Int; } }
        public bool IsLong { get { return type == JsonType.Long; } }
        public bool IsDouble { get { return type == JsonType.Double; } }
        bool IsNumber { get { return type == JsonType.Int || type == JsonType.Long || type == JsonType.Double; } }

        public JsonType GetJsonType() { return type; }

        void BecomeObject()
        {
            if (type == JsonType.Object) return;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            type = JsonType.Object;
            fields = new Dictionary<string, JsonData>();
            order = new List<string>();
        }

        void BecomeArray()
        {
            if (type == JsonType.Array) return;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a list");
            type = JsonType.Array;
            items = new List<JsonData>();
        }

        public JsonData this[string key]
        {
            get
            {
                BecomeObject();
                JsonData v;
                if (!fields.TryGetValue(key, out v)) throw new KeyNotFoundException("The given key '" + key + "' was not present in the JsonData.");
                return v;
            }
            set
            {
                BecomeObject();
                if (!fields.ContainsKey(key)) order.Add(key);
                fields[key] = value;
            }
        }

        public JsonData this[int index]
        {
            get
            {
                if (type == JsonType.Object) return fields[order[index]];
                BecomeArray();
                return items[index];
            }
            set
            {
                if (type == JsonType.Object) { fields[order[index]] = value; return; }
                BecomeArray();
                items[index] = value;
            }
        }

        public int Count
        {
            get
            {
                if (type == JsonType.Array) return items.Count;
                if (type == JsonType.Object) return order.Count;
                // An uninitialized instance counts as empty here, where LitJson throws
                // InvalidOperationException because it has to be initialized first.
                if (type == JsonType.None) return 0;
                throw new InvalidOperationException("Instance of JsonData is not a collection");
            }
        }

        public ICollection<string> Keys
        {
            // The keys are copied into an array, so keys added later do not show in it, unlike
            // LitJson, which returns the dictionary's live key collection.
            get { BecomeObject(); return order.ToArray(); }
        }

        void IDictionary.Clear()
        {
            if (type == JsonType.Array) items.Clear();
            else if (type == JsonType.Object) { fields.Clear(); order.Clear(); }
        }

        static JsonData Wrap(object value)
        {
            if (value == null || value is JsonData) return (JsonData)value;
            if (value is bool) return new JsonData((bool)value);
            if (value is int) return new JsonData((int)value);
            if (value is long) return new JsonData((long)value);
            if (value is double) return new JsonData((double)value);
            if (value is float) return new JsonData((double)(float)value);
            if (value is string) return new JsonData((string)value);
            throw new ArgumentException("Unable to wrap " + value.GetType() + " with JsonData");
        }

        // ---- conversions ----

        static JsonData Number(JsonData data, string target)
        {
            if (data == null || !data.IsNumber) throw new InvalidCastException("Instance of JsonData doesn't hold a number (wanted " + target + ")");
            return data;
        }

        /// <summary>
        /// A Double is truncated toward zero, so 0.85 gives 0 and -2.7 gives -2, where LitJson
        /// throws InvalidCastException for anything but Int. A null JsonData throws
        /// InvalidCastException here, while LitJson's operators throw NullReferenceException.
        /// </summary>
        public static explicit operator int(JsonData data)
        {
            data = Number(data, "int");
            return data.type == JsonType.Double ? (int)data.dbl : (int)data.num;
        }

        public static explicit operator long(JsonData data)
        {
            data = Number(data, "long");
            return data.type == JsonType.Double ? (long)data.dbl : data.num;
        }

        public static explicit operator double(JsonData data)
        {
            data = Number(data, "double");
            return data.type == JsonType.Double ? data.dbl : data.num;
        }

        public static explicit operator float(JsonData data)
        {
            data = Number(data, "float");
            return data.type == JsonType.Double ? (float)data.dbl : data.num;
        }

        public static explicit operator bool(JsonData data)
        {
            if (data == null || data.type != JsonType.Boolean) throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
            return data.flag;
        }

        public static explicit operator string(JsonData data)
        {
            // A null JsonData converts to a null string here, while LitJson throws
            // NullReferenceException.
            if (data == null) return null;
            if (data.type != JsonType.String) throw new InvalidCastException("Instance of JsonData doesn't hold a string");
            return data.str;
        }

        // ---- text ----
        public override string ToString()
        {
            switch (type)
            {
                case JsonType.String: return str;
                case JsonType.Int:
                case JsonType.Long: return num.ToString(CultureInfo.InvariantCulture);
                case JsonType.Double: return dbl.ToString(CultureInfo.InvariantCulture);
                case JsonType.Boolean: return flag.ToString();
                case JsonType.Array: return "JsonData array";
                case JsonType.Object: return "JsonData object";
                default: return "Uninitialized JsonData";
            }
        }

        public string ToJson()
        {
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            using (JsonTextWriter w = new JsonTextWriter(sw))
            {
                w.Formatting = Formatting.None;
                Write(w, this);
            }
            return sw.ToString();
        }

        static void Write(JsonTextWriter w, JsonData d)
        {
            if (d == null) { w.WriteNull(); return; }
            switch (d.type)
            {
                case JsonType.Object:
                    w.WriteStartObject();
                    foreach (string k in d.order) { w.WritePropertyName(k); Write(w, d.fields[k]); }
                    w.WriteEndObject();
                    break;
                case JsonType.Array:
                    w.WriteStartArray();
                    foreach (JsonData item in d.items) Write(w, item);
                    w.WriteEndArray();
                    break;
                case JsonType.String: w.WriteValue(d.str); break;
                case JsonType.Int:
                case JsonType.Long: w.WriteValue(d.num); break;
                case JsonType.Double: w.WriteValue(d.dbl); break;
                case JsonType.Boolean: w.WriteValue(d.flag); break;
                default: w.WriteNull(); break;
            }
        }

        internal static JsonData Read(JsonTextReader r)
        {
            switch (r.TokenType)
            {
                case JsonToken.StartObject:
                {
                    JsonData d = new JsonData();
                    d.BecomeObject();
                    while (r.Read() && r.TokenType != JsonToken.EndObject)
                    {
                        if (r.TokenType == JsonToken.Comment) continue;
                        string key = (string)r.Value;
                        r.Read();
                        while (r.TokenType == JsonToken.Comment) r.Read();
                        d[key] = Read(r);
                    }
                    return d;
                }
                case JsonToken.StartArray:
                {
                    JsonData d = new JsonData();
                    d.BecomeArray();
                    while (r.Read() && r.TokenType != JsonToken.EndArray)
                    {
                        if (r.TokenType == JsonToken.Comment) continue;
                        d.items.Add(Read(r));
                    }
                    return d;
                }
                case JsonToken.Integer:
                    if (r.Value is BigInteger) return new JsonData((double)(BigInteger)r.Value);
                    long n = Convert.ToInt64(r.Value, CultureInfo.InvariantCulture);
                    return n >= int.MinValue && n <= int.MaxValue ? new JsonData((int)n) : new JsonData(n);
                case JsonToken.Float: return new JsonData(Convert.ToDouble(r.Value, CultureInfo.InvariantCulture));
                case JsonToken.String: return new JsonData((string)r.Value);
                case JsonToken.Boolean: return new JsonData((bool)r.Value);
                case JsonToken.Null:
                case JsonToken.Undefined: return null;
                default: throw new JsonReaderException("Unexpected token " + r.TokenType + " in JSON text");
            }
        }

        // ---- IDictionary (the game casts JsonData objects to IDictionary) ----
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (type == JsonType.Array) return items.GetEnumerator();
            // Enumerating an uninitialized instance turns it into an empty object and yields
            // nothing, where LitJson throws InvalidOperationException.
            BecomeObject();
            List<KeyValuePair<string, JsonData>> pairs = new List<KeyValuePair<string, JsonData>>();
            foreach (string k in order) pairs.Add(new KeyValuePair<string, JsonData>(k, fields[k]));
            return pairs.GetEnumerator();
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            BecomeObject();
            
            List<DictionaryEntry> entries = new List<DictionaryEntry>();
            foreach (string k in order) entries.Add(new DictionaryEntry(k, fields[k]));
            return new EntryEnumerator(entries);
        }

        class EntryEnumerator : IDictionaryEnumerator
        {
            readonly List<DictionaryEntry> entries;
            int pos = -1;
            public EntryEnumerator(List<DictionaryEntry> entries) { this.entries = entries; }
            public DictionaryEntry Entry { get { return entries[pos]; } }
            public object Key { get { return Entry.Key; } }
            public object Value { get { return Entry.Value; } }
            public object Current { get { return Entry; } }
            public bool MoveNext() { return ++pos < entries.Count; }
            public void Reset() { pos = -1; }
        }

        object IDictionary.this[object key]
        {
            get { BecomeObject(); JsonData v; fields.TryGetValue((string)key, out v); return v; }
            set { this[(string)key] = Wrap(value); }
        }
        ICollection IDictionary.Keys { get { BecomeObject(); return order.ToArray(); } }
        ICollection IDictionary.Values
        {
            get
            {
                BecomeObject();
                List<JsonData> values = new List<JsonData>();
                foreach (string k in order) values.Add(fields[k]);
                return values;
            }
        }
        bool IDictionary.Contains(object key) { BecomeObject(); return key is string && fields.ContainsKey((string)key); }
        void IDictionary.Add(object key, object value)
        {
            BecomeObject();
            string k = (string)key;
            if (fields.ContainsKey(k)) throw new ArgumentException("An item with the same key has already been added: " + k);
            this[k] = Wrap(value);
        }
        void IDictionary.Remove(object key)
        {
            BecomeObject();
            if (fields.Remove((string)key)) order.Remove((string)key);
        }
        bool IDictionary.IsFixedSize { get { return false; } }
        bool IDictionary.IsReadOnly { get { return false; } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
        void ICollection.CopyTo(Array array, int index)
        {
            foreach (object o in (IEnumerable)this) array.SetValue(o, index++);
        }
    }

    public class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            using (JsonTextReader r = Reader(json))
            {
                if (!r.Read()) return null;
                while (r.TokenType == JsonToken.Comment) if (!r.Read()) return null;
                return JsonData.Read(r);
            }
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        public static string ToJson(object obj)
        {
            JsonData d = obj as JsonData;
            if (d != null) return d.ToJson();
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            });
        }

        static JsonTextReader Reader(string json)
        {
            JsonTextReader r = new JsonTextReader(new StringReader(json ?? ""));
            r.DateParseHandling = DateParseHandling.None;
            r.FloatParseHandling = FloatParseHandling.Double;
            return r;
        }
    }

    public class JsonWriter
    {
        readonly JsonTextWriter w;

        public JsonWriter(StringBuilder sb)
        {
            w = new JsonTextWriter(new StringWriter(sb, CultureInfo.InvariantCulture));
            w.Formatting = Formatting.None;
        }

        public void WriteObjectStart() { w.WriteStartObject(); w.Flush(); }
        public void WriteObjectEnd() { w.WriteEndObject(); w.Flush(); }
        public void WriteArrayStart() { w.WriteStartArray(); w.Flush(); }
        public void WriteArrayEnd() { w.WriteEndArray(); w.Flush(); }
        public void WritePropertyName(string name) { w.WritePropertyName(name); w.Flush(); }
        public void Write(bool value) { w.WriteValue(value); w.Flush(); }
        public void Write(int value) { w.WriteValue(value); w.Flush(); }
        public void Write(long value) { w.WriteValue(value); w.Flush(); }
        public void Write(double value) { w.WriteValue(value); w.Flush(); }
        public void Write(float value) { w.WriteValue(value); w.Flush(); }
        public void Write(string value) { w.WriteValue(value); w.Flush(); }
    }
}
