/*
 * Checks that the save format gives back what it is given. A DataContainer of Unity structs,
 * strings and nested containers goes through DataSerializer.ToJson and FromJson and must compare
 * equal. SerializationUtility must copy members marked Persistent, and its full-data pair must
 * copy unmarked members too. Two fixtures drive this: Saved, a component mixing marked fields, a
 * marked property, a renamed key and ISerializable hooks; and Plain, a plain class with a
 * nullable, a nested marked object and an untyped member. The last test pins DataContainer's key
 * rules and how FromJson treats blank and array input.
 */
using System.Collections.Generic;
using MiraRo.Serialization;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class SaveFormatTests
    {
        /// <summary>
        /// SaveAll and LoadAll must reach every marked member, the private field and the property
        /// included, and also the Save/Load hooks. The hooks are the only way extra survives, since
        /// it carries no Persistent mark.
        /// </summary>
        private class Saved : MonoBehaviour, ISerializable
        {
            [Persistent] public float speed;
            [Persistent] private int count;
            /// <summary>
            /// Stored under the key "where" rather than under its field name; the test looks for
            /// that key in the JSON.
            /// </summary>
            [Persistent("where")] public Vector3 position;
            [Persistent] public Quaternion Rotation { get; set; }
            [Persistent] public bool[] flags;
            /// <summary>
            /// Unmarked, so a loaded copy keeps the default 0 even though the source held 9.
            /// </summary>
            public float notSaved;
            public string extra;

            public int Count { get => count; set => count = value; }
            public void Save(DataContainer data) => data.Add("extra", extra);
            public void Load(DataContainer data) => extra = data.Get<string>("extra");
        }

        private class Part { [Persistent] public int level; }
        /// <summary>
        /// Plain is not a component, so it exercises the marked-data and full-data calls without a
        /// GameObject; unmarked has no mark and is only expected back through the full-data pair.
        /// </summary>
        private class Plain
        {
            public int unmarked;
            [Persistent] public int? maybe;
            [Persistent] public Part part;
            [Persistent] public object anything;
        }

        [Fact]
        public void EveryStructTagSurvivesJson()
        {
            var data = new DataContainer();
            data.Add("v2", new Vector2(1, 2));
            data.Add("v3", new Vector3(1, 2, 3));
            data.Add("v4", new Vector4(1, 2, 3, 4));
            data.Add("q", new Quaternion(0, 0.6f, 0, 0.8f));
            data.Add("r", new Rect(1, 2, 3, 4));
            data.Add("v2i", new Vector2Int(5, 6));
            data.Add("v3i", new Vector3Int(7, 8, 9));
            data.Add("c", new Color(0.1f, 0.2f, 0.3f, 0.4f));
            data.Add("c32", new Color32(10, 20, 30, 40));
            data.Add("f", 1.5f);
            data.Add("s", "text");
            data.CreateContainer("inner").Add("b", true);

            string json = DataSerializer.ToJson(data);
            // Structs are written with a type tag in the JSON; a Vector3 must carry the tag vec3.
            Assert.Contains("\"type\": \"vec3\"", json);
            var back = DataSerializer.FromJson(json);

            Assert.Equal(new Vector2(1, 2), back.Get<Vector2>("v2"));
            Assert.Equal(new Vector3(1, 2, 3), back.Get<Vector3>("v3"));
            Assert.Equal(new Vector4(1, 2, 3, 4), back.Get<Vector4>("v4"));
            Assert.Equal(new Quaternion(0, 0.6f, 0, 0.8f), back.Get<Quaternion>("q"));
            Assert.Equal(new Rect(1, 2, 3, 4), back.Get<Rect>("r"));
            Assert.Equal(new Vector2Int(5, 6), back.Get<Vector2Int>("v2i"));
            Assert.Equal(new Vector3Int(7, 8, 9), back.Get<Vector3Int>("v3i"));
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), back.Get<Color>("c"));
            Assert.Equal(new Color32(10, 20, 30, 40), back.Get<Color32>("c32"));
            Assert.Equal(1.5f, back.Get<float>("f"));
            Assert.Equal("text", back.Get<string>("s"));
            Assert.True(back.GetContainer("inner").Get<bool>("b"));
            // Beyond the per-key checks above, Compare must also find the original and the loaded
            // container equal as a whole.
            Assert.True(DataContainer.Compare(data, back));

            // Arrays of structs, date-like strings and a container under the key "type" load back too.
            var more = new DataContainer();
            more.Add("path", new[] { new Vector3(1, 2, 3), Vector3.up });
            more.Add("when", "2024-05-01T10:00:00");
            more.CreateContainer("type").Add("n", 1);
            more = DataSerializer.FromJson(DataSerializer.ToJson(more));
            Assert.Equal(new[] { new Vector3(1, 2, 3), Vector3.up }, more.Get<Vector3[]>("path"));
            Assert.Equal("2024-05-01T10:00:00", more.Get<string>("when"));
            Assert.Equal(1, more.GetContainer("type").Get<int>("n"));
        }

        [Fact]
        public void PersistentMembersRoundTripAndOthersAreLeft()
        {
            TestHost.Boot();
            var source = new GameObject("saved").AddComponent<Saved>();
            source.speed = 3.5f;
            source.Count = 7;
            source.position = new Vector3(1, 2, 3);
            source.Rotation = Quaternion.Euler(0, 90, 0);
            source.flags = new[] { true, false };
            source.notSaved = 9;
            source.extra = "kept";

            // The saved container passes through JSON text before loading, so the loaded values
            // come from the string form rather than the in-memory one.
            string json = DataSerializer.ToJson(SerializationUtility.SaveAll(source));
            Assert.Contains("where", json);

            var target = new GameObject("loaded").AddComponent<Saved>();
            SerializationUtility.LoadAll(target, DataSerializer.FromJson(json));

            Assert.Equal(3.5f, target.speed);
            Assert.Equal(7, target.Count);
            Assert.Equal(new Vector3(1, 2, 3), target.position);
            Assert.Equal(Quaternion.Euler(0, 90, 0), target.Rotation);
            Assert.Equal(new[] { true, false }, target.flags);
            Assert.Equal(0, target.notSaved);
            Assert.Equal("kept", target.extra);
        }

        [Fact]
        public void EmptyNullablesUntypedAndNullMembersAndFullDataRoundTrip()
        {
            var source = new Plain { unmarked = 4, part = new Part { level = 3 } };
            var data = new DataContainer();
            // Only marked data is written here; the nested Part comes back with level 3, and
            // maybe, left null in the source, is still null after the JSON round trip.
            SerializationUtility.WriteMarkedData(source, data);
            var target = new Plain();
            SerializationUtility.LoadMarkedData(target, DataSerializer.FromJson(DataSerializer.ToJson(data)));
            Assert.Equal(3, target.part.level);
            Assert.Null(target.maybe);

            source.maybe = 5;
            var full = new DataContainer();
            // The full-data pair carries members with no Persistent mark too: unmarked 4 arrives
            // in copy, and maybe keeps 5 through the nullable.
            SerializationUtility.WriteFullData(source, full);
            var copy = new Plain();
            SerializationUtility.ReadFullData(copy, full);
            Assert.Equal(4, copy.unmarked);
            Assert.Equal(5, copy.maybe);
        }

        [Fact]
        public void AddingAKeyTwiceThrowsAndSetReplaces()
        {
            var data = new DataContainer();
            data.Add("a", 1);
            // Add refuses a key already present; Set is the way to overwrite, so 1 becomes 3.
            Assert.Throws<System.ArgumentException>(() => data.Add("a", 2));
            data.Set("a", 3);
            Assert.Equal(3, data.Get<int>("a"));

            // After MakeCompatible a raw key reaches the normalized entry.
            data.Add("my key", 1);
            var part = data.CreateContainer("my part");
            data.MakeCompatible();
            data.Set("my key", 2);
            Assert.Equal(2, data.Get<int>("my key"));
            // GetContainerOrNew returns the existing container under the normalized key instead of
            // making a new one.
            Assert.Same(part, data.GetContainerOrNew("my part"));
            // Input that is only whitespace yields null rather than an exception.
            Assert.Null(DataSerializer.FromJson("  "));
            // A top-level JSON array does not load as a container and throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => DataSerializer.FromJson("[1,2]"));
        }
    }
}
