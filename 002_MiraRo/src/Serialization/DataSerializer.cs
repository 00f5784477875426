/*
 * Converts DataContainer trees to indented JSON and back using Newtonsoft.Json's JToken model.
 * ToJson walks values recursively through BuildToken, which writes primitives as JSON values,
 * containers and dictionaries as objects, arrays and other enumerables as arrays, and selected
 * Unity structs as small objects tagged by a "type" string. FromJson parses the text into a token
 * tree and hands it to ConvertTokenToValue, which rebuilds containers, recognizes the same tags,
 * and picks the narrowest CLR type for numbers and arrays. Tag and field names in the two methods
 * must match for Unity structs to round-trip, and not every type comes back as the type that was
 * written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace MiraRo.Serialization
{
    public static class DataSerializer
    {
        public static string ToJson(DataContainer data)
        {
            // A null container becomes the literal JSON null, which FromJson maps back to null.
            if (data == null)
                return "null";

            var token = BuildToken(data);
            return token.ToString(Formatting.Indented);
        }

        public static DataContainer FromJson(string json)
        {
            // Empty, whitespace-only and literal null input all yield null rather than an
            // exception.
            if (string.IsNullOrWhiteSpace(json))
                return null;

            if (json.Trim() == "null")
                return null;

            // The root must be a JSON object. Arrays and scalars are rejected instead of being
            // cast. Date-like strings stay strings rather than becoming date tokens.
            var token = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (token.Type != JTokenType.Object)
                throw new ArgumentException("Root JSON must be an object representing a DataContainer");

            return (DataContainer)ConvertTokenToValue(token);
        }

        private static object ConvertTokenToValue(JToken token)
        {
            // Returning null here is what lets the object branch drop properties whose JSON value
            // is null.
            if (token == null || token.Type == JTokenType.Null)
                return null;

            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = (JObject)token;

                    // detect wrapped value types e.g. { "type": "vec2", "x":..., "y":... }
                    // Only a scalar can be a tag; a key "type" holding a container or array is data.
                    var typeToken = obj["type"] as JValue;
                    string typeName = typeToken?.Value<string>();

                    if (typeName != null)
                    {
                        switch (typeName)
                        {
                            // Each case reads the fields BuildToken writes for that tag: col32
                            // components are read as bytes, vec2i and vec3i as ints, and the rest
                            // as floats.
                            case "vec2":
                                return new UnityEngine.Vector2(obj["x"].Value<float>(), obj["y"].Value<float>());
                            case "vec3":
                                return new UnityEngine.Vector3(obj["x"].Value<float>(), obj["y"].Value<float>(), obj["z"].Value<float>());
                            case "vec4":
                                return new UnityEngine.Vector4(obj["x"].Value<float>(), obj["y"].Value<float>(), obj["z"].Value<float>(), obj["w"].Value<float>());
                            case "quat":
                                return new UnityEngine.Quaternion(obj["x"].Value<float>(), obj["y"].Value<float>(), obj["z"].Value<float>(), obj["w"].Value<float>());
                            case "rect":
                                return new UnityEngine.Rect(obj["x"].Value<float>(), obj["y"].Value<float>(), obj["width"].Value<float>(), obj["height"].Value<float>());
                            case "vec2i":
                                return new UnityEngine.Vector2Int(obj["x"].Value<int>(), obj["y"].Value<int>());
                            case "vec3i":
                                return new UnityEngine.Vector3Int(obj["x"].Value<int>(), obj["y"].Value<int>(), obj["z"].Value<int>());
                            case "col":
                                return new UnityEngine.Color(obj["r"].Value<float>(), obj["g"].Value<float>(), obj["b"].Value<float>(), obj["a"].Value<float>());
                            case "col32":
                                return new UnityEngine.Color32(obj["r"].Value<byte>(), obj["g"].Value<byte>(), obj["b"].Value<byte>(), obj["a"].Value<byte>());
                            // An unrecognized tag falls through, and the object, including its
                            // "type" key, is read as an ordinary container.
                            default:
                                break;
                        }
                    }

                    // normal object -> DataContainer
                    var dc = new DataContainer();
                    // Properties whose value converts to null are skipped, so they are absent from
                    // the container rather than present with a null value.
                    foreach (var prop in obj.Properties())
                    {
                        var val = ConvertTokenToValue(prop.Value);
                        if (val != null)
                            dc.Add(prop.Name, val);
                    }
                    return dc;

                case JTokenType.Array:
                    var arr = (JArray)token;
                    // With no element to inspect, an empty array of any kind comes back as an
                    // empty DataContainer array.
                    if (arr.Count == 0)
                        return new DataContainer[0];

                    // all DataContainer objects, or tagged Unity structs?
                    if (arr.All(t => t.Type == JTokenType.Object))
                    {
                        // The array takes the first element's type, so Vector3[] comes back as
                        // Vector3[] and containers as DataContainer[].
                        var items = arr.Select(ConvertTokenToValue).ToArray();
                        // items[0] cannot be null here, because the object branch always returns
                        // either a struct or a container.
                        var typed = Array.CreateInstance(items[0].GetType(), items.Length);
                        Array.Copy(items, typed, items.Length);
                        return typed;
                    }

                    // all booleans?
                    if (arr.All(t => t.Type == JTokenType.Boolean))
                    {
                        bool[] B = new bool[arr.Count];
                        for (int i = 0; i < arr.Count; i++)
                            B[i] = arr[i].Value<bool>();
                        return B;
                    }

                    // all integers?
                    if (arr.All(t => t.Type == JTokenType.Integer))
                    {
                        // pick int[] if all fit, otherwise long[]
                        long min = long.MaxValue, max = long.MinValue;
                        // Example: for [1, 5000000000] the max exceeds int.MaxValue, so the whole
                        // array becomes long[], while [1, -2] stays int[].
                        for (int i = 0; i < arr.Count; i++)
                        {
                            long v = arr[i].Value<long>();
                            if (v < min) min = v;
                            if (v > max) max = v;
                        }

                        if (min >= int.MinValue && max <= int.MaxValue)
                        {
                            int[] I = new int[arr.Count];
                            for (int i = 0; i < arr.Count; i++)
                                I[i] = arr[i].Value<int>();
                            return I;
                        }
                        else
                        {
                            long[] L = new long[arr.Count];
                            for (int i = 0; i < arr.Count; i++)
                                L[i] = arr[i].Value<long>();
                            return L;
                        }
                    }

                    // all floats/doubles?
                    if (arr.All(t => t.Type == JTokenType.Float || t.Type == JTokenType.Integer))
                    {
                        // pick float[] if everything can be exactly represented as float, otherwise double[]
                        bool fitsFloat = true;
                        // Integers are accepted here because an all-integer array has already
                        // returned above, so this case catches mixes such as [1, 2.5].
                        double[] tmp = new double[arr.Count];
                        for (int i = 0; i < arr.Count; i++)
                        {
                            tmp[i] = arr[i].Value<double>();
                            var f = (float)tmp[i];
                            // Example: 0.1 differs from its float by about 1.5e-9 and passes,
                            // while 16777217.5 rounds to the float 16777218, off by 0.5, so an
                            // array containing it becomes double[].
                            if (Math.Abs(tmp[i] - f) > 1e-6) // allow tiny rounding
                                fitsFloat = false;
                        }

                        if (fitsFloat)
                        {
                            float[] F = new float[arr.Count];
                            for (int i = 0; i < arr.Count; i++)
                                F[i] = (float)tmp[i];
                            return F;
                        }
                        else
                        {
                            double[] D = new double[arr.Count];
                            for (int i = 0; i < arr.Count; i++)
                                D[i] = tmp[i];
                            return D;
                        }
                    }

                    // all strings?
                    if (arr.All(t => t.Type == JTokenType.String))
                    {
                        string[] S = new string[arr.Count];
                        for (int i = 0; i < arr.Count; i++)
                            S[i] = arr[i].Value<string>();
                        return S;
                    }

                    // else heterogeneous array: store each element as its JSON text
                    var generic = new string[arr.Count];
                    // Example: [1, "a", null] becomes the strings 1, "a" with its quotes, and
                    // null, so element kinds are lost and a reader must parse each entry again;
                    // nested arrays also end up here.
                    for (int i = 0; i < arr.Count; i++)
                        generic[i] = arr[i].ToString(Formatting.None);
                    return generic;

                case JTokenType.Integer:
                    // Example: 42 comes back as int and 3000000000 as long, so readers must expect
                    // either type for a JSON integer.
                    long lv = token.Value<long>();
                    if (lv >= int.MinValue && lv <= int.MaxValue)
                        return (int)lv;
                    return lv;

                case JTokenType.Float:
                    // Same float-or-double choice as for arrays, made per value: 2.5 returns a
                    // float.
                    double dv = token.Value<double>();
                    float fv = (float)dv;
                    if (Math.Abs(dv - fv) < 1e-6)
                        return fv;
                    return dv;

                case JTokenType.String:
                    return token.Value<string>();

                case JTokenType.Boolean:
                    return token.Value<bool>();

                // Any other token kind returns null, which the object branch then drops.
                default:
                    return null;
            }
        }

        private static JToken BuildToken(object obj)
        {
            if (obj == null)
                return JValue.CreateNull();

            // DataContainer -> JObject
            if (obj is DataContainer container)
            {
                var jo = new JObject();
                foreach (var kv in container.GetAll())
                    jo[kv.Key] = BuildToken(kv.Value);
                return jo;
            }

            Type type = obj.GetType();

            // Primitive and common types -> JValue
            if (obj is string || obj is bool || obj is char ||
                obj is byte || obj is sbyte || obj is short || obj is ushort ||
                obj is int || obj is uint || obj is long || obj is ulong ||
                obj is float || obj is double || obj is decimal ||
                obj is DateTime || obj is Guid || type.IsEnum)
            {
                // String must be matched here before the IEnumerable branch, which would otherwise
                // write it as an array of characters. DateTime is written as a JSON date, and
                // because FromJson disables date parsing it reads back as a string; char also
                // reads back as a string.
                return new JValue(obj);
            }

            // Unity types -> small objects
            if (obj is UnityEngine.Vector2 v2)
                return new JObject { ["type"] = "vec2", ["x"] = v2.x, ["y"] = v2.y };
            // Tags written in these branches are read by the matching cases in
            // ConvertTokenToValue, so renaming either side breaks the round-trip.
            if (obj is UnityEngine.Vector3 v3)
                return new JObject { ["type"] = "vec3", ["x"] = v3.x, ["y"] = v3.y, ["z"] = v3.z };
            if (obj is UnityEngine.Vector4 v4)
                return new JObject { ["type"] = "vec4", ["x"] = v4.x, ["y"] = v4.y, ["z"] = v4.z, ["w"] = v4.w };
            if (obj is UnityEngine.Quaternion qt)
                return new JObject { ["type"] = "quat", ["x"] = qt.x, ["y"] = qt.y, ["z"] = qt.z, ["w"] = qt.w };
            if (obj is UnityEngine.Rect r)
                return new JObject { ["type"] = "rect", ["x"] = r.x, ["y"] = r.y, ["width"] = r.width, ["height"] = r.height };
            if (obj is UnityEngine.Vector2Int v2i)
                return new JObject { ["type"] = "vec2i", ["x"] = v2i.x, ["y"] = v2i.y };
            if (obj is UnityEngine.Vector3Int v3i)
                return new JObject { ["type"] = "vec3i", ["x"] = v3i.x, ["y"] = v3i.y, ["z"] = v3i.z };
            if (obj is UnityEngine.Color col)
                return new JObject { ["type"] = "col", ["r"] = col.r, ["g"] = col.g, ["b"] = col.b, ["a"] = col.a };
            if (obj is UnityEngine.Color32 c32)
                return new JObject { ["type"] = "col32", ["r"] = c32.r, ["g"] = c32.g, ["b"] = c32.b, ["a"] = c32.a };

            // dictionaries
            if (obj is System.Collections.Generic.IDictionary<string, object> dict)
            {
                // Dictionaries are handled before the IEnumerable branch because they are also
                // enumerable and would otherwise be written as arrays of entries.
                var jo = new JObject();
                foreach (var kv in dict)
                    jo[kv.Key] = BuildToken(kv.Value);
                return jo;
            }

            if (obj is System.Collections.IDictionary nonGenericDict)
            {
                // Keys are written with ToString, so two keys that format the same end up as one
                // property holding the later value.
                var jo = new JObject();
                foreach (System.Collections.DictionaryEntry de in nonGenericDict)
                    jo[de.Key.ToString()] = BuildToken(de.Value);
                return jo;
            }

            // arrays / collections -> JArray (recursively)
            if (obj is Array arr)
            {
                // On reading, the array type is chosen again from the JSON, so a byte[] returns as
                // int[] and an empty array of any type as DataContainer[].
                var ja = new JArray();
                foreach (var item in arr)
                    ja.Add(BuildToken(item));
                return ja;
            }

            if (obj is System.Collections.IEnumerable enumerable)
            {
                // Lists and other enumerables also read back as plain arrays, not as their
                // original collection type.
                var ja = new JArray();
                foreach (var item in enumerable)
                    ja.Add(BuildToken(item));
                return ja;
            }

            // wrapper types exposing their boxed value through ValueObject
            if (type.Name == "NullableValue")
            {
                // The wrapper is matched by type name only. Its ValueObject is written in its
                // place, and if that property is missing the object falls through to the fallback
                // below.
                var valueProp = type.GetProperty("ValueObject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if(valueProp != null)
                    return BuildToken(valueProp.GetValue(obj));
            }

            // final fallback: try JToken.FromObject but guard for unsupported types
            try
            {
                // Remaining types get Newtonsoft's default serialization; if that throws, the
                // object's ToString is stored instead and reads back as a plain string.
                return JToken.FromObject(obj);
            }
            catch
            {
                // last resort: store string representation
                return new JValue(obj.ToString());
            }
        }
    }
}
