// Stand-in for SimpleJSON: JSON.Parse and the JSONNode members the game reads, parsed by System.Text.Json, and the
// JSONObject/JSONArray the fish games build to send (ToString gives the JSON text).
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    // A node is a parsed JSON value, or "missing" (a key or index that is not there, or JSON null):
    // a missing node equals null and indexing it gives another missing node, so chains never throw.
    public class JSONNode
    {
        private readonly JsonElement element;
        private readonly bool missing;

        protected JSONNode(JsonElement element, bool missing)
        {
            this.element = element;
            this.missing = missing || element.ValueKind == JsonValueKind.Null || element.ValueKind == JsonValueKind.Undefined;
        }

        private static readonly JSONNode Missing = new JSONNode(default(JsonElement), true);

        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument document = JsonDocument.Parse(aJSON))
            {
                return new JSONNode(document.RootElement.Clone(), false);
            }
        }

        public JSONNode this[string aKey]
        {
            get
            {
                if (!missing && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out JsonElement value))
                {
                    return new JSONNode(value, false);
                }
                return Missing;
            }
        }

        public JSONNode this[int aIndex]
        {
            get
            {
                if (missing || aIndex < 0 || aIndex >= Count)
                {
                    return Missing;
                }
                if (element.ValueKind == JsonValueKind.Array)
                {
                    return new JSONNode(element[aIndex], false);
                }
                return new JSONNode(element.EnumerateObject().ElementAt(aIndex).Value, false);
            }
        }

        public int Count
        {
            get
            {
                if (missing)
                {
                    return 0;
                }
                switch (element.ValueKind)
                {
                    case JsonValueKind.Array: return element.GetArrayLength();
                    case JsonValueKind.Object: return element.EnumerateObject().Count();
                    default: return 0;
                }
            }
        }

        private string Value
        {
            get
            {
                if (missing)
                {
                    return null;
                }
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return element.GetRawText();
                }
            }
        }

        public double AsDouble
        {
            get
            {
                double result;
                if (!missing && element.ValueKind == JsonValueKind.Number)
                {
                    return element.GetDouble();
                }
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0.0;
            }
        }

        public int AsInt
        {
            get { return (int)AsDouble; }
        }

        public long AsLong
        {
            get { return (long)AsDouble; }
        }

        public bool AsBool
        {
            get
            {
                bool result;
                if (missing)
                {
                    return false;
                }
                if (element.ValueKind == JsonValueKind.Number)
                {
                    return element.GetDouble() != 0.0;
                }
                // A string other than "true" or "false" gives false here, whereas SimpleJSON's
                // AsBool gives true for any non-empty value that bool.TryParse rejects.
                return bool.TryParse(Value, out result) && result;
            }
        }

        public override string ToString()
        {
            return missing ? "null" : element.GetRawText();
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONNode(JsonSerializer.SerializeToElement(s), false);
        }

        public static implicit operator JSONNode(double n)
        {
            return new JSONNode(JsonSerializer.SerializeToElement(n), false);
        }

        public static implicit operator JSONNode(bool b)
        {
            return new JSONNode(JsonSerializer.SerializeToElement(b), false);
        }

        public static implicit operator string(JSONNode d)
        {
            return ReferenceEquals(d, null) ? null : d.Value;
        }

        public static implicit operator int(JSONNode d)
        {
            return ReferenceEquals(d, null) ? 0 : d.AsInt;
        }

        public static implicit operator float(JSONNode d)
        {
            return ReferenceEquals(d, null) ? 0f : (float)d.AsDouble;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.missing;
            bool bNull = ReferenceEquals(b, null) || (b is JSONNode node && node.missing);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }
    }

    // An object the game builds to send: members are set by key.
    public class JSONObject : JSONNode
    {
        private readonly JsonObject members = new JsonObject();

        /// <summary>
        /// The base element stays an empty object, so reading a built JSONObject through JSONNode's
        /// indexers or Count finds no members, and only ToString shows what was set; SimpleJSON's
        /// JSONObject reads its members back.
        /// </summary>
        public JSONObject() : base(JsonSerializer.SerializeToElement(new { }), false)
        {
        }

        public new JSONNode this[string aKey]
        {
            set { members[aKey] = JsonNode.Parse(value.ToString()); }
        }

        public override string ToString()
        {
            return members.ToJsonString();
        }
    }

    // An array the game builds to send.
    public class JSONArray : JSONNode
    {
        private readonly JsonArray items = new JsonArray();

        /// <summary>
        /// The base element stays an empty array, so Count is 0 and indexing gives a missing node
        /// whatever was added; only ToString shows the items, whereas SimpleJSON's JSONArray reads
        /// them back.
        /// </summary>
        public JSONArray() : base(JsonSerializer.SerializeToElement(new int[0]), false)
        {
        }

        public void Add(JSONNode aItem)
        {
            items.Add(JsonNode.Parse(aItem.ToString()));
        }

        public override string ToString()
        {
            return items.ToJsonString();
        }
    }
}
