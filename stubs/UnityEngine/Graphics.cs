// A stand-in for the Unity engine, written for this project: meshes, materials, textures, cameras and
// command buffers. It draws nothing: a camera keeps its command buffers, and a command buffer keeps the
// calls that it gets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using N = System.Numerics;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector3[] normals { get; set; }
        public Bounds bounds { get; set; }

        /// <summary> Sets the bounds to the box around the vertices </summary>
        public void RecalculateBounds()
        {
            N.Vector3 min = new N.Vector3(float.MaxValue), max = new N.Vector3(float.MinValue);
            foreach (Vector3 vertex in vertices)
            {
                min = N.Vector3.Min(min, vertex.ToNumerics());
                max = N.Vector3.Max(max, vertex.ToNumerics());
            }
            bounds = new Bounds { min = Vector3.From(min), max = Vector3.From(max) };
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIDs = new Dictionary<string, int>();

        /// <summary>
        /// Never null here, unlike Unity, which gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        /// <summary> One id per property name </summary>
        public static int PropertyToID(string name)
        {
            if (!propertyIDs.TryGetValue(name, out int id))
            {
                id = propertyIDs.Count + 1;
                propertyIDs[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// The shader is ignored here, unlike Unity, whose material keeps it.
        /// </summary>
        public Material(Shader shader)
        {
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The size is ignored here, unlike Unity, whose texture keeps its width and height.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The size and depth are ignored here, unlike Unity, whose render texture keeps them.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
        }
    }

    public sealed class MaterialPropertyBlock
    {
        /// <summary> Stand-in only: the values set, by property id </summary>
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public void SetVectorArray(int nameID, Vector4[] values) => this.values[nameID] = values.Clone();
    }

    public enum CameraType { Game = 1, SceneView = 2 }

    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary> Called by the engine after a camera has rendered its frame </summary>
        public static CameraCallback onPostRender;

        private readonly List<(CameraEvent evt, CommandBuffer buffer)> commandBuffers = new List<(CameraEvent evt, CommandBuffer buffer)>();

        public CameraType cameraType { get; set; } = CameraType.Game;
        public bool orthographic { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => commandBuffers.Add((evt, buffer));
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => commandBuffers.Remove((evt, buffer));
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => commandBuffers.Where(c => c.evt == evt).Select(c => c.buffer).ToArray();
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeLighting = 6 }

    public enum BuiltinRenderTextureType { CameraTarget = 2, GBuffer0 = 10, GBuffer1 = 11, GBuffer2 = 12 }

    /// <summary> A render target; the stand-in draws nothing, so it keeps no target </summary>
    public struct RenderTargetIdentifier
    {
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier();
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier();
    }

    public class CommandBuffer
    {
        /// <summary> Stand-in only, a member that Unity lacks: one call that the buffer recorded. For draws: the mesh,
        /// material, pass and instance count, a copy of the matrices and of the property values at the time; for
        /// SetRenderTarget: the count of colour targets </summary>
        public sealed record Command(string name, Mesh mesh = null, Material material = null, int shaderPass = 0, int count = 0,
            Matrix4x4[] matrices = null, Dictionary<int, object> properties = null);

        /// <summary> Stand-in only, a member that Unity lacks: the calls recorded since the last Clear, in order </summary>
        public readonly List<Command> commands = new List<Command>();

        public string name { get; set; }

        public void Clear() => commands.Clear();
        public void GetTemporaryRT(int nameID, int width, int height) => commands.Add(new Command(nameof(GetTemporaryRT)));
        public void ReleaseTemporaryRT(int nameID) => commands.Add(new Command(nameof(ReleaseTemporaryRT)));
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => commands.Add(new Command(nameof(Blit)));
        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth) => commands.Add(new Command(nameof(SetRenderTarget), count: colors.Length));
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => commands.Add(new Command(nameof(ClearRenderTarget)));

        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties)
        {
            commands.Add(new Command(nameof(DrawMeshInstanced), mesh, material, shaderPass, count, matrices[..count], new Dictionary<int, object>(properties.values)));
        }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
        {
            commands.Add(new Command(nameof(DrawMesh), mesh, material, shaderPass, 1, new[] { matrix }, new Dictionary<int, object>(properties.values)));
        }
    }
}
