// Stand-in for Unity's Camera, renderers, materials, LOD groups, Terrain, RenderSettings and GUI
// (the engine stand-in, not Unity): they hold state and draw nothing; the camera's projection is
// a plain perspective through Screen.width/height.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f, m_NearClipPlane = 0.3f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

        /// <summary>The first enabled camera, on an active object, tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public float aspect => (float)Screen.width / Screen.height;

        private float TanHalfFov => (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad / 2);

        /// <summary>Camera-space point at depth z (along the view axis) under a screen position.</summary>
        private Vector3 ViewPoint(Vector3 screen, float z) => new Vector3(
            (screen.x / Screen.width * 2 - 1) * TanHalfFov * aspect * z, (screen.y / Screen.height * 2 - 1) * TanHalfFov * z, z);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 local = ViewPoint(pos, 1f);
            return new Ray(transform.position + transform.rotation * (local * m_NearClipPlane), transform.rotation * local);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * ViewPoint(position, position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float w = Math.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            return new Vector3((v.x / (w * TanHalfFov * aspect) + 1) / 2 * Screen.width, (v.y / (w * TanHalfFov) + 1) / 2 * Screen.height, v.z);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader it can't find; this stub always returns a new shader
        /// with the name given.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_textures) m_textures[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string name, Texture value) => m_textures[name] = value;
        public Texture GetTexture(string name) => m_textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        private bool m_instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>This renderer's own material: the shared one is copied on first use, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!m_instanced)
                {
                    m_Material = m_Material == null ? new Material((Shader)null) { name = "Default-Material (Instance)" }
                        : new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform m_RootBone;
        [SerializeField] private Transform[] m_Bones;

        public Transform rootBone { get => m_RootBone; set => m_RootBone = value; }
        public Transform[] bones { get => m_Bones; set => m_Bones = value; }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        [SerializeField] private LOD[] m_LODs;

        public void SetLODs(LOD[] lods) => m_LODs = (LOD[])lods.Clone();
        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        /// <summary>
        /// Empty, so nothing is recomputed, unlike Unity.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public class Terrain : Behaviour
    {
        [SerializeField] private float m_DetailObjectDistance = 80f, m_HeightmapPixelError = 5f;
        [SerializeField] private bool m_DrawTreesAndFoliage = true;

        public float detailObjectDistance { get => m_DetailObjectDistance; set => m_DetailObjectDistance = value; }
        public float heightmapPixelError { get => m_HeightmapPixelError; set => m_HeightmapPixelError = value; }
        public bool drawTreesAndFoliage { get => m_DrawTreesAndFoliage; set => m_DrawTreesAndFoliage = value; }
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; } = 0.01f;
    }

    public static class GUI
    {
        /// <summary>
        /// Draws nothing, unlike Unity's GUI.Label.
        /// </summary>
        public static void Label(Rect position, string text) { }
    }
}
