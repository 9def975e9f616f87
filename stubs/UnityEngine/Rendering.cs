// Stand-in for Unity's rendering types: Camera, Renderer, MeshRenderer, Material, Shader, MaterialPropertyBlock.
// Nothing is drawn; they keep the values they are given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var all = Engine.Find<Camera>(false).Where(c => c.enabled).ToList();
                return all.FirstOrDefault(c => c.tag == "MainCamera") ?? all.FirstOrDefault();
            }
        }

        /// <summary>Pinhole model over the Screen: the ray starts at the camera and passes through the pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * tan * aspect, (2f * pos.y / Screen.height - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    /// <summary>A blank placeholder material: it declares no shader properties.</summary>
    public class Material : Object
    {
        public bool HasProperty(int nameID) => false;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void Clear() => values.Clear();
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : default;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        internal override bool EnabledForMessages => enabled;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        [NonSerialized] MaterialPropertyBlock block;
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) foreach (var kv in block.values) dest.values[kv.Key] = kv.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block = null; return; }
            block = new MaterialPropertyBlock();
            foreach (var kv in properties.values) block.values[kv.Key] = kv.Value;
        }
        /// <summary>World box of a unit cube mesh under the transform.</summary>
        public Bounds bounds => Geometry.WorldBox(transform, Vector3.zero, Vector3.one);
    }

    public class MeshRenderer : Renderer { }

    internal static class Geometry
    {
        /// <summary>Axis-aligned world bounds of a local box (center, size) under a transform.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var half = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
            return b;
        }
    }
}
