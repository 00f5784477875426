// Stand-in for UnityEngine's Shader: named shaders, stable property ids and global shader values kept in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal static readonly ShaderPropertySheet globals = new ShaderPropertySheet();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        /// <summary>
        /// Always 2000 here, whereas Unity returns the queue set in the shader.
        /// </summary>
        public int renderQueue => 2000;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            found.Clear();
            globals.Clear();
            globalKeywords.Clear();
        }

        /// <summary>
        /// Here any non-empty name gives a shader, made on first request and then reused, whereas
        /// Unity returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (found.TryGetValue(name, out var s) && s != null) return s;
            s = new Shader { name = name };
            found[name] = s;
            return s;
        }

        // Ids are never reset: game classes cache them in static fields.
        public static int PropertyToID(string name)
        {
            // Ids here run 1, 2, 3 in order of first request, whereas Unity's ids are other
            // numbers that can change between runs of the game.
            if (name == null) name = "";
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }


        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);

        public static void SetGlobalFloat(string name, float value) => globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => globals.SetFloat(nameID, value);
        public static float GetGlobalFloat(string name) => globals.GetFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => globals.GetFloat(nameID);
        public static void SetGlobalInt(string name, int value) => globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalInt(int nameID, int value) => globals.SetFloat(nameID, value);
        public static int GetGlobalInt(string name) => (int)globals.GetFloat(PropertyToID(name));
        public static int GetGlobalInt(int nameID) => (int)globals.GetFloat(nameID);
        public static void SetGlobalInteger(string name, int value) => globals.SetInteger(PropertyToID(name), value);
        public static void SetGlobalInteger(int nameID, int value) => globals.SetInteger(nameID, value);
        public static int GetGlobalInteger(string name) => globals.GetInteger(PropertyToID(name));
        public static int GetGlobalInteger(int nameID) => globals.GetInteger(nameID);
        public static void SetGlobalVector(string name, Vector4 value) => globals.SetVector(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => globals.SetVector(nameID, value);
        public static Vector4 GetGlobalVector(string name) => globals.GetVector(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => globals.GetVector(nameID);
        public static void SetGlobalColor(string name, Color value) => globals.SetColor(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => globals.SetColor(nameID, value);
        public static Color GetGlobalColor(string name) => globals.GetColor(PropertyToID(name));
        public static Color GetGlobalColor(int nameID) => globals.GetColor(nameID);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => globals.Set(nameID, value);
        public static Matrix4x4 GetGlobalMatrix(string name) => globals.GetMatrix(PropertyToID(name));
        public static Matrix4x4 GetGlobalMatrix(int nameID) => globals.GetMatrix(nameID);
        public static void SetGlobalTexture(string name, Texture value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => globals.Set(nameID, value);
        public static Texture GetGlobalTexture(string name) => globals.Get<Texture>(PropertyToID(name));
        public static Texture GetGlobalTexture(int nameID) => globals.Get<Texture>(nameID);
        public static void SetGlobalBuffer(string name, GraphicsBuffer value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalBuffer(int nameID, GraphicsBuffer value) => globals.Set(nameID, value);
        public static void SetGlobalBuffer(string name, ComputeBuffer value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalBuffer(int nameID, ComputeBuffer value) => globals.Set(nameID, value);
        public static GraphicsBuffer GetGlobalBuffer(string name) => globals.Get<GraphicsBuffer>(PropertyToID(name));
        public static GraphicsBuffer GetGlobalBuffer(int nameID) => globals.Get<GraphicsBuffer>(nameID);
        public static void SetGlobalFloatArray(string name, float[] values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalFloatArray(int nameID, float[] values) => globals.SetArray(nameID, values);
        public static void SetGlobalFloatArray(string name, List<float> values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalFloatArray(int nameID, List<float> values) => globals.SetArray(nameID, values);
        public static float[] GetGlobalFloatArray(string name) => globals.GetArray<float>(PropertyToID(name));
        public static float[] GetGlobalFloatArray(int nameID) => globals.GetArray<float>(nameID);
        public static void SetGlobalVectorArray(string name, Vector4[] values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => globals.SetArray(nameID, values);
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) => globals.SetArray(nameID, values);
        public static Vector4[] GetGlobalVectorArray(string name) => globals.GetArray<Vector4>(PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(int nameID) => globals.GetArray<Vector4>(nameID);
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalMatrixArray(int nameID, Matrix4x4[] values) => globals.SetArray(nameID, values);
    }
}
