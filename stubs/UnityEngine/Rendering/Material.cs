// Stand-in for the Unity engine's Material and Shader: a material keeps the shader, render queue and the
// properties set on it; Shader.Find gives the one shader of that name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Shader shader;
        public int renderQueue = -1;
        Dictionary<string, object> props = new Dictionary<string, object>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            name = source.name + " (Instance)"; shader = source.shader; renderQueue = source.renderQueue;
            props = new Dictionary<string, object>(source.props);
        }

        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) && v is float f ? f : 0f; }
        public void SetColor(string name, Color value) { props[name] = value; }
        public void SetTexture(string name, Texture value) { props[name] = value; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader s;
            if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }
}
