// Stand-in for UnityEngine's MaterialPropertyBlock: per-renderer property overrides kept as values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderPropertySheet sheet = new ShaderPropertySheet();

        public bool isEmpty => sheet.Count == 0;
        public void Clear() => sheet.Clear();

        public bool HasProperty(string name) => sheet.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => sheet.Has(nameID);
        public bool HasFloat(string name) => sheet.HasFloat(Shader.PropertyToID(name));
        public bool HasFloat(int nameID) => sheet.HasFloat(nameID);
        public bool HasInt(string name) => sheet.HasFloat(Shader.PropertyToID(name));
        public bool HasInt(int nameID) => sheet.HasFloat(nameID);
        public bool HasInteger(string name) => sheet.HasInteger(Shader.PropertyToID(name));
        public bool HasInteger(int nameID) => sheet.HasInteger(nameID);
        public bool HasColor(string name) => sheet.HasVector(Shader.PropertyToID(name));
        public bool HasColor(int nameID) => sheet.HasVector(nameID);
        public bool HasVector(string name) => sheet.HasVector(Shader.PropertyToID(name));
        public bool HasVector(int nameID) => sheet.HasVector(nameID);
        public bool HasTexture(string name) => sheet.Has<Texture>(Shader.PropertyToID(name));
        public bool HasTexture(int nameID) => sheet.Has<Texture>(nameID);
        public bool HasMatrix(string name) => sheet.Has<Matrix4x4>(Shader.PropertyToID(name));
        public bool HasMatrix(int nameID) => sheet.Has<Matrix4x4>(nameID);
        public bool HasBuffer(string name) => HasBuffer(Shader.PropertyToID(name));
        public bool HasBuffer(int nameID) => sheet.Has<GraphicsBuffer>(nameID) || sheet.Has<ComputeBuffer>(nameID);

        public void SetFloat(string name, float value) => sheet.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => sheet.SetFloat(nameID, value);
        public float GetFloat(string name) => sheet.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => sheet.GetFloat(nameID);
        public void SetInt(string name, int value) => sheet.SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => sheet.SetFloat(nameID, value);
        public int GetInt(string name) => (int)sheet.GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)sheet.GetFloat(nameID);
        public void SetInteger(string name, int value) => sheet.SetInteger(Shader.PropertyToID(name), value);
        public void SetInteger(int nameID, int value) => sheet.SetInteger(nameID, value);
        public int GetInteger(string name) => sheet.GetInteger(Shader.PropertyToID(name));
        public int GetInteger(int nameID) => sheet.GetInteger(nameID);
        public void SetColor(string name, Color value) => sheet.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => sheet.SetColor(nameID, value);
        public Color GetColor(string name) => sheet.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => sheet.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => sheet.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => sheet.SetVector(nameID, value);
        public Vector4 GetVector(string name) => sheet.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => sheet.GetVector(nameID);
        public void SetMatrix(string name, Matrix4x4 value) => sheet.Set(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => sheet.Set(nameID, value);
        public Matrix4x4 GetMatrix(string name) => sheet.GetMatrix(Shader.PropertyToID(name));
        public Matrix4x4 GetMatrix(int nameID) => sheet.GetMatrix(nameID);
        public void SetTexture(string name, Texture value) => sheet.Set(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => sheet.Set(nameID, value);
        public Texture GetTexture(string name) => sheet.Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => sheet.Get<Texture>(nameID);
        public void SetBuffer(string name, GraphicsBuffer value) => sheet.Set(Shader.PropertyToID(name), value);
        public void SetBuffer(int nameID, GraphicsBuffer value) => sheet.Set(nameID, value);
        public void SetBuffer(string name, ComputeBuffer value) => sheet.Set(Shader.PropertyToID(name), value);
        public void SetBuffer(int nameID, ComputeBuffer value) => sheet.Set(nameID, value);
        public void SetFloatArray(string name, float[] values) => sheet.SetArray(Shader.PropertyToID(name), values);
        public void SetFloatArray(int nameID, float[] values) => sheet.SetArray(nameID, values);
        public void SetFloatArray(string name, List<float> values) => sheet.SetArray(Shader.PropertyToID(name), values);
        public void SetFloatArray(int nameID, List<float> values) => sheet.SetArray(nameID, values);
        public float[] GetFloatArray(string name) => sheet.GetArray<float>(Shader.PropertyToID(name));
        public float[] GetFloatArray(int nameID) => sheet.GetArray<float>(nameID);
        public void SetVectorArray(string name, Vector4[] values) => sheet.SetArray(Shader.PropertyToID(name), values);
        public void SetVectorArray(int nameID, Vector4[] values) => sheet.SetArray(nameID, values);
        public void SetVectorArray(string name, List<Vector4> values) => sheet.SetArray(Shader.PropertyToID(name), values);
        public void SetVectorArray(int nameID, List<Vector4> values) => sheet.SetArray(nameID, values);
        public Vector4[] GetVectorArray(string name) => sheet.GetArray<Vector4>(Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(int nameID) => sheet.GetArray<Vector4>(nameID);
        public void SetMatrixArray(string name, Matrix4x4[] values) => sheet.SetArray(Shader.PropertyToID(name), values);
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => sheet.SetArray(nameID, values);
        public Matrix4x4[] GetMatrixArray(string name) => sheet.GetArray<Matrix4x4>(Shader.PropertyToID(name));
        public Matrix4x4[] GetMatrixArray(int nameID) => sheet.GetArray<Matrix4x4>(nameID);
    }
}
