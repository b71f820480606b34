// Stand-in for the System.Net.Json library, which no package registry here serves. Written from
// this project's calls: JSON text is parsed by System.Text.Json and mapped onto these types.
using System.Collections.Generic;
using System.Text.Json;
namespace System.Net.Json
{
    public abstract class JsonObject
    {
        public abstract object GetValue();
    }

    public class JsonNumberValue : JsonObject
    {
        double value;
        public JsonNumberValue(double value)
        {
            this.value = value;
        }
        public override object GetValue()
        {
            return this.value;
        }
    }

    public class JsonObjectCollection : JsonObject
    {
        Dictionary<string, JsonObject> members = new Dictionary<string, JsonObject>();
        public JsonObject this[string name]
        {
            get
            {
                JsonObject member;
                if (!this.members.TryGetValue(name, out member))
                {
                    throw new KeyNotFoundException("JSON object has no member \"" + name + "\"");
                }
                return member;
            }
            internal set
            {
                this.members[name] = value;
            }
        }
        public override object GetValue()
        {
            return this.members;
        }
    }

    public class JsonArrayCollection : JsonObject
    {
        internal List<JsonObject> items = new List<JsonObject>();
        public JsonObject this[int index]
        {
            get
            {
                return this.items[index];
            }
        }
        public override object GetValue()
        {
            return this.items;
        }
    }

    public class JsonTextParser
    {
        public JsonObject Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                return Map(document.RootElement);
            }
        }

        static JsonObject Map(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObjectCollection collection = new JsonObjectCollection();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        collection[property.Name] = Map(property.Value);
                    }
                    return collection;
                case JsonValueKind.Array:
                    JsonArrayCollection array = new JsonArrayCollection();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.items.Add(Map(item));
                    }
                    return array;
                case JsonValueKind.Number:
                    return new JsonNumberValue(element.GetDouble());
                default:
                    // In this stub, JSON strings, booleans and null throw NotSupportedException,
                    // whereas a full JSON parser such as the library's accepts every valid JSON
                    // value; the settings used in the tests hold only objects, arrays and numbers.
                    throw new NotSupportedException("JSON " + element.ValueKind + " values are not supported");
            }
        }
    }
}
