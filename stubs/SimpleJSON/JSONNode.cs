// Stands in for the SimpleJSON library's node types; reading and writing JSON is done by Newtonsoft.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    /// <summary>A JSON value. Reading a key or index that is not there gives an empty node
    /// (Value "", AsInt 0, AsBool false, AsArray an empty array).</summary>
    public class JSONNode
    {
        internal JSONNode() { }

        public virtual JSONNode this[string key]
        {
            get { return new JSONNode(); }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONNode(); }
            set { }
        }

        /// <summary>The text of a plain value; "" for objects, arrays, null and missing nodes.</summary>
        public virtual string Value
        {
            get { return string.Empty; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    return i;
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return (int)d;
                return 0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public float AsFloat
        {
            get
            {
                float f;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>"true"/"false" (any case) as written; any other non-empty text reads as true.</summary>
        public bool AsBool
        {
            get
            {
                bool b;
                if (bool.TryParse(Value, out b))
                    return b;
                return !string.IsNullOrEmpty(Value);
            }
            set { Value = value ? "true" : "false"; }
        }

        /// <summary>This node as an array; an empty array when it is not one.</summary>
        public JSONArray AsArray
        {
            // SimpleJSON gives null for a node that is not an array; this stub gives a new empty
            // one.
            get { return this as JSONArray ?? new JSONArray(); }
        }

        internal virtual JToken ToToken()
        {
            return JValue.CreateNull();
        }

        /// <summary>Compact JSON text of the node.</summary>
        public override string ToString()
        {
            return ToToken().ToString(Formatting.None);
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        public static JSONNode Parse(string aJSON)
        {
            using (var reader = new JsonTextReader(new StringReader(aJSON)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Decimal;
                return FromToken(JToken.ReadFrom(reader));
            }
        }

        internal static JSONNode FromToken(JToken token)
        {
            var obj = token as JObject;
            if (obj != null)
            {
                var result = new JSONClass();
                foreach (var property in obj.Properties())
                    result.Add(property.Name, FromToken(property.Value));
                return result;
            }
            var array = token as JArray;
            if (array != null)
            {
                var result = new JSONArray();
                foreach (var item in array)
                    result.Add(FromToken(item));
                return result;
            }
            return new JSONData((JValue)token);
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            // An index out of range also gives a detached empty node here, where SimpleJSON gives
            // a lazy creator that appends to this array when a value is set on it.
            get { return index >= 0 && index < _items.Count ? _items[index] : new JSONNode(); }
            set
            {
                if (index >= 0 && index < _items.Count)
                    _items[index] = value;
                else
                    _items.Add(value);
            }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public void Add(JSONNode item)
        {
            _items.Add(item);
        }

        internal override JToken ToToken()
        {
            var array = new JArray();
            foreach (var item in _items)
                array.Add(item == null ? JValue.CreateNull() : item.ToToken());
            return array;
        }
    }

    /// <summary>A JSON object; keys keep the order they were added in.</summary>
    public class JSONClass : JSONNode
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, JSONNode> _values = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                // A missing key gives a detached empty node, so setting a value on it changes
                // nothing; SimpleJSON instead gives a lazy creator that adds the key to this
                // object once a value is set on it.
                return _values.TryGetValue(key, out node) ? node : new JSONNode();
            }
            set { Add(key, value); }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < _keys.Count ? _values[_keys[index]] : new JSONNode(); }
            set
            {
                if (index >= 0 && index < _keys.Count)
                    _values[_keys[index]] = value;
            }
        }

        public override int Count
        {
            get { return _keys.Count; }
        }

        /// <summary>Sets the key, replacing a value already there.</summary>
        public void Add(string aKey, JSONNode aItem)
        {
            if (!_values.ContainsKey(aKey))
                _keys.Add(aKey);
            _values[aKey] = aItem;
        }

        internal override JToken ToToken()
        {
            var obj = new JObject();
            foreach (var key in _keys)
                obj[key] = _values[key] == null ? JValue.CreateNull() : _values[key].ToToken();
            return obj;
        }
    }

    /// <summary>A plain value: a string, or a number, boolean or null read from JSON.</summary>
    public class JSONData : JSONNode
    {
        private JValue _value;

        public JSONData(string aData)
        {
            _value = new JValue(aData);
        }

        public JSONData(int aData)
        {
            _value = new JValue(aData);
        }

        internal JSONData(JValue value)
        {
            _value = value;
        }

        public override string Value
        {
            get
            {
                switch (_value.Type)
                {
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return string.Empty;
                    case JTokenType.Boolean:
                        return (bool)_value.Value ? "true" : "false";
                    default:
                        return System.Convert.ToString(_value.Value, CultureInfo.InvariantCulture) ?? string.Empty;
                }
            }
            set { _value = new JValue(value); }
        }

        internal override JToken ToToken()
        {
            // Numbers and booleans are written back unquoted, including a value made by
            // JSONData(int); SimpleJSON's JSONData writes every value as a quoted string.
            return _value;
        }
    }
}
