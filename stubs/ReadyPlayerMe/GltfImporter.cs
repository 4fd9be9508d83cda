// Stand-in for Ready Player Me's glTF importer (not the real SDK): SharpGLTF reads the .glb, nodes become GameObjects.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using UnityEngine;
using NMatrix = System.Numerics.Matrix4x4;

namespace ReadyPlayerMe.Core
{
    public class GltfImporter
    {
        private readonly CancellationToken m_token;

        public GltfImporter(CancellationToken token) { m_token = token; }

        public Task<GameObject> Import(byte[] bytes)
        {
            m_token.ThrowIfCancellationRequested();
            // The file is parsed and built synchronously, so the returned task is already
            // complete, and cancellation is checked only once, before parsing. No mesh data,
            // materials or textures are loaded, so the renderers that Build adds carry no mesh,
            // unlike the Ready Player Me importer.
            return Task.FromResult(Build(ModelRoot.ParseGLB(bytes), "glTF"));
        }

        /// <summary>One GameObject per node of the default scene; a SkinnedMeshRenderer per skinned mesh, a MeshRenderer otherwise.</summary>
        internal static GameObject Build(ModelRoot model, string name)
        {
            var root = new GameObject(name);
            var nodes = new Dictionary<Node, Transform>();
            foreach (Node node in model.DefaultScene.VisualChildren) Create(node, root.transform, nodes);
            foreach (var (node, t) in nodes.Where(n => n.Key.Mesh != null).ToList())
            {
                if (node.Skin == null) { t.gameObject.AddComponent<MeshRenderer>(); continue; }
                var renderer = t.gameObject.AddComponent<SkinnedMeshRenderer>();
                renderer.bones = node.Skin.Joints.Select(j => nodes[j]).ToArray();
                renderer.rootBone = node.Skin.Skeleton != null ? nodes[node.Skin.Skeleton] : renderer.bones.FirstOrDefault();
            }
            return root;
        }

        private static void Create(Node node, Transform parent, Dictionary<Node, Transform> nodes)
        {
            var go = new GameObject(string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name);
            go.transform.SetParent(parent, false);
            NMatrix.Decompose(node.LocalMatrix, out var s, out var r, out var p);
            // glTF is right-handed, Unity left-handed: mirror along x.
            go.transform.localPosition = new Vector3(-p.X, p.Y, p.Z);
            go.transform.localRotation = new Quaternion(r.X, -r.Y, -r.Z, r.W);
            go.transform.localScale = new Vector3(s.X, s.Y, s.Z);
            nodes[node] = go.transform;
            foreach (Node child in node.VisualChildren) Create(child, go.transform, nodes);
        }
    }
}
