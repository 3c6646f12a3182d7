using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace EvveLor
{
    /// <summary>
    /// Lets the renderer subscribe and draw in edit mode, scene view cameras included.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("SC Decals/Decal Renderer")]
    public sealed class DecalRenderer : MonoBehaviour
    {
        /// <summary> This class is a singleton, here we can grab it with ease </summary>
        public static DecalRenderer Instance;

        [Tooltip("(Recommended) Explicitly render using GPU Instancing, when disabled Unity's batching system will enable instancing if the right conditions are met")]
        public bool useGPUInstancing = true;
        /// <summary> Draws albedo on the decals </summary>
        public bool renderAlbedo = true;
        /// <summary> Draws normals on the decals </summary>
        public bool renderNormals = true;
        /// <summary> Draws roughness on the decals </summary>
        public bool renderRoughness = false;

        /// <summary> Each decal sample the geometry normal buffer to allow the decals to
        /// wrap around the object, but when in front of objects it requires additional passes
        /// to compensate for gaps and artifacts. This lowers the quality of the texture to save
        /// on performance when necessary </summary>
        [Space, Tooltip("Controls the resolution of the geometry normals texture sampled by decals.\n\nLower quality will induce aliased edges on objects in front of decals.")] public Accuracy accuracy = Accuracy.Normal;
        /// <summary>
        /// Negated when requesting the normals copy. Negative sizes are taken relative to the
        /// camera, -1 meaning its full pixel size.
        /// </summary>
        public enum Accuracy { Low = 3, Normal = 2, High = 1 }

        /// <summary>
        /// One buffer per camera, attached at BeforeLighting; OnDisable detaches them again.
        /// </summary>
        public Dictionary<Camera, CommandBuffer> CameraCommandBuffers = new Dictionary<Camera, CommandBuffer>();
        public Camera targetCamera;

        [Tooltip("If you're using a stacked camera setup, then rendering isn't automatically applied to camera's with a lower depth.\n\nIn which case, assign them here.")]
        public Camera[] cameras;

        private CommandBuffer cmd;

        private int normalsID = Shader.PropertyToID("_NormalsCopy");
        private int roughnessID = Shader.PropertyToID("_RoughnessCopy");

        /// <summary>
        /// The albedo pass writes GBuffer0 and the camera target together in one draw.
        /// </summary>
        private RenderTargetIdentifier[] diffuseMRT, normalMRT, roughnessMRT;

        private int _AlbedoUV = Shader.PropertyToID("_AlbedoUV");
        private int _NormalUV = Shader.PropertyToID("_NormalUV");
        private int _Params   = Shader.PropertyToID("_Params");
        private int _Color    = Shader.PropertyToID("_Color");

        private MaterialPropertyBlock props;

        public void OnDisable()
        {
            // Make sure to clean up all PER CAMERA command buffers
            foreach (var camera in CameraCommandBuffers)
            {
                // Destroyed cameras compare false and are skipped rather than touched.
                if (camera.Key)
                    camera.Key.RemoveCommandBuffer(CameraEvent.BeforeLighting, camera.Value);
            }
            CameraCommandBuffers.Clear();
            Camera.onPostRender -= Render;
        }


        /// <summary>
        /// Cast to the shader pass index, so the order must match the decal shader: Albedo 0,
        /// Normal 1, Roughness 2.
        /// </summary>
        private enum Pass { Albedo, Normal, Roughness }

        /// <summary>
        /// Runs every frame, in edit mode too, for projectors flagged dynamic.
        /// </summary>
        public void Update()
        {
            // update dynamic decal properties
            for (int i = 0; i < DecalSystem.DynamicProjectors.Count; i++)
            {
                DecalSystem.DynamicProjectors[i].UpdateDecal();
            }
        }


        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            Instance = this;

            cmd = new CommandBuffer();
            diffuseMRT = new RenderTargetIdentifier[] { BuiltinRenderTextureType.GBuffer0, BuiltinRenderTextureType.CameraTarget };
            normalMRT = new RenderTargetIdentifier[] { BuiltinRenderTextureType.GBuffer2 };
            roughnessMRT = new RenderTargetIdentifier[] { BuiltinRenderTextureType.GBuffer1 };
            if (props == null)
            {
                props = new MaterialPropertyBlock();
            }
            if (cameras != null)
                for (int i = 0; i < cameras.Length; i++)
                {
                    ValidateCamera(cameras[i]);
                }
            // Called after each camera renders, so the recorded commands run at that camera's next
            // BeforeLighting.
            Camera.onPostRender += Render;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        [ContextMenu("Refresh decals")]
        void RefreshDecals()
        {
            foreach (var item in FindObjectsOfType<DecalProjector>())
            {
                item.ReRegisterDecal();
            }
        }


        /// <summary>
        /// Leaves cmd pointing at this camera's buffer, cleared so one frame's draws do not pile
        /// onto the last. A null camera leaves cmd unchanged.
        /// </summary>
        public void ValidateCamera(Camera cam)
        {
            targetCamera = cam;
            if (!targetCamera)
                return;

            cmd = null;
            if (CameraCommandBuffers.ContainsKey(targetCamera))
            {
                cmd = CameraCommandBuffers[targetCamera];
                cmd.Clear();
                if (cmd == null)
                {
                    CameraCommandBuffers.Remove(targetCamera);
                    return;
                }
            }
            else
            {
                cmd = new CommandBuffer();
                cmd.name = "Deferred Decals";
                CameraCommandBuffers[targetCamera] = cmd;
                // Attached only the first time a camera is seen, so the buffer is never added
                // twice.
                targetCamera.AddCommandBuffer(CameraEvent.BeforeLighting, cmd);
            }
        }

        /// <summary>
        /// Don't render decals for camera types that don't actually run deferred lighting, and don't render anything
        /// to render texture cameras either.
        /// </summary>
        bool IsInvalidCamera(Camera cam)
        {
            // Scene view cameras always draw decals, whatever the other checks would say.
            if (cam.cameraType == CameraType.SceneView)
                return false;
            return (cam.cameraType != CameraType.Game
                || cam.orthographic // deferred lighting doesn't support orthographic camera
                || cam.clearFlags == CameraClearFlags.Depth
                || cam.targetTexture != null
                || cam.hideFlags != HideFlags.None);
        }

        public void Render(Camera cam)
        {
            if (IsInvalidCamera(cam))
            {
                return;
            }

            // Must come first, because it selects and clears this camera's buffer before any
            // command is recorded.
            ValidateCamera(cam);

            // Normals are copied before decals overwrite GBuffer2, so decals sample the unmodified
            // geometry normals.
            cmd.GetTemporaryRT(normalsID, -(int)accuracy, -(int)accuracy);
            cmd.Blit(BuiltinRenderTextureType.GBuffer2, normalsID);

            if (renderRoughness)
            {
                cmd.GetTemporaryRT(roughnessID, -(int)accuracy, -(int)accuracy);
                cmd.Blit(BuiltinRenderTextureType.GBuffer1, roughnessID);
                cmd.SetRenderTarget(roughnessMRT, BuiltinRenderTextureType.CameraTarget);
                // Roughness is drawn from the normals layers, so it only covers decals batched for
                // normals.
                DrawLayers(DecalSystem.normalsLayers, Pass.Roughness);
            }
            if (renderNormals)
            {
                cmd.SetRenderTarget(normalMRT, BuiltinRenderTextureType.CameraTarget);
                DrawLayers(DecalSystem.normalsLayers, Pass.Normal);
            }
            if (renderAlbedo)
            {
                cmd.SetRenderTarget(diffuseMRT, BuiltinRenderTextureType.CameraTarget);
                DrawLayers(DecalSystem.albedoLayers, Pass.Albedo);
            }




            cmd.ClearRenderTarget(false, false, Color.clear);

            cmd.ReleaseTemporaryRT(normalsID);
        }

        private void DrawLayers(SortedDictionary<int, List<DecalBatch>> layers, Pass shaderPass)
        {
            // SortedDictionary yields keys in ascending order, so higher layers draw over lower
            // ones.
            foreach (var layer in layers)
            {
                DrawBatches(layer.Value, shaderPass);
            }
        }

        /// <summary> Drawing system for instances </summary>
        /// <param name="batches"> A list of decal batches to be drawn </param>
        /// <param name="shaderPass"> Which shader pass to perform on the materials in a batch (albedo, normals, roughness?) </param>
        private void DrawBatches(List<DecalBatch> batches, Pass shaderPass)
        {
            // The instanced draw relies on the first decals.Count slots of each array holding live
            // data.
            if (useGPUInstancing && SystemInfo.supportsInstancing)
            {
                foreach (var batch in batches)
                {
                    props.SetVectorArray(_AlbedoUV, batch.albedoUVs);
                    props.SetVectorArray(_NormalUV, batch.normalUVs);
                    props.SetVectorArray(_Params, batch.parameters);
                    props.SetVectorArray(_Color, batch.colors);
                    cmd.DrawMeshInstanced(DecalSystem.DecalMesh, 0, batch.material, (int)shaderPass, batch.matrices, batch.decals.Count, props);
                }
            }
            else // GPU Instancing not available (or disabled)
            {
                foreach (var batch in batches)
                {
                    foreach (var decal in batch.decals)
                    {
                        if (decal == null)
                        {
                            return;
                        }

                        // This path reads each decal's own fields, not the batch arrays.
                        props.SetVector(_AlbedoUV, decal.albedoUV);
                        props.SetVector(_NormalUV, decal.normalUV);
                        props.SetVector(_Params, decal.parameters);
                        props.SetVector(_Color, decal.color);
                        cmd.DrawMesh(DecalSystem.DecalMesh, decal.matrix, batch.material, 0, (int)shaderPass, props);
                    }
                }
            }
        }
    }
}
