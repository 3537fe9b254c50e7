// Stand-in for the Unity engine's Renderer family and MeshFilter/LODGroup: plain holders of what is set. Reading
// materials gives this renderer its own copies of the shared materials (once), in a new array each time, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] HashSet<Material> owned = new HashSet<Material>();

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { Material[] m = m_Materials.Length > 0 ? sharedMaterials : new Material[1]; m[0] = value; m_Materials = m; }
        }
        public Material[] materials
        {
            get
            {
                m_Materials = m_Materials.Select(m => !m || owned.Contains(m) ? m : Own(new Material(m))).ToArray();
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }
        public Material material
        {
            get { if (m_Materials.Length == 0) sharedMaterial = Own(new Material((Shader)null)); return materials[0]; }
            set { sharedMaterial = value; }
        }

        Material Own(Material m) { owned.Add(m); return m; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class SpriteRenderer : Renderer { public Sprite sprite; }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class LODGroup : Component { }
}
