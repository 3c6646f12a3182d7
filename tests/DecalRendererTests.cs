using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace EvveLor.Tests
{
    public class DecalRendererTests : SceneTest
    {
        private static Camera NewCamera() => new GameObject("Camera").AddComponent<Camera>();

        [Fact]
        public void RendererRecordsNormalsThenAlbedoLayerByLayer()
        {
            DecalAtlas atlas = Atlas();
            Projector(atlas, layer: 1);
            Projector(atlas);
            Projector(atlas);
            Camera camera = NewCamera();
            DecalRenderer renderer = new GameObject("Renderer").AddComponent<DecalRenderer>();
            Camera.onPostRender(camera);
            Camera.onPostRender(camera);

            CommandBuffer buffer = camera.GetCommandBuffers(CameraEvent.BeforeLighting).Single();
            Assert.Equal("Deferred Decals", buffer.name);
            Assert.Equal(new[] { "GetTemporaryRT", "Blit", "SetRenderTarget", "DrawMeshInstanced", "DrawMeshInstanced", "SetRenderTarget",
                "DrawMeshInstanced", "DrawMeshInstanced", "ClearRenderTarget", "ReleaseTemporaryRT" }, buffer.commands.Select(c => c.name));
            // Pass 1 is normals and pass 0 albedo, as Program.cs prints them. All normals draws
            // come before all albedo draws, and within each pass layer 0 comes first: its two
            // projectors give a count of 2, and layer 1's single projector gives a count of 1.
            Assert.Equal(new[] { (1, 2), (1, 1), (0, 2), (0, 1) }, buffer.commands.Where(c => c.material != null).Select(c => (c.shaderPass, c.count)));

            renderer.renderRoughness = true;
            Camera.onPostRender(camera);
            // With roughness on, pass 2 is drawn first, once per layer, so each pass appears
            // twice.
            Assert.Equal(new[] { 2, 2, 1, 1, 0, 0 }, buffer.commands.Where(c => c.material != null).Select(c => c.shaderPass));

            renderer.renderRoughness = false;
            renderer.useGPUInstancing = false;
            Camera.onPostRender(camera);
            // Without instancing, each of the three decals gets its own DrawMesh in each pass.
            Assert.Equal(new[] { 1, 1, 1, 0, 0, 0 }, buffer.commands.Where(c => c.name == "DrawMesh").Select(c => c.shaderPass));

            renderer.enabled = false;
            // Disabling the renderer is expected to take the buffer off the camera straight away,
            // with no frame needed.
            Assert.Empty(camera.GetCommandBuffers(CameraEvent.BeforeLighting));
        }

        [Fact]
        public void OnlyCamerasThatRenderDeferredGetTheBuffer()
        {
            Projector(Atlas());
            Camera orthographic = NewCamera(), toTexture = NewCamera(), sceneView = NewCamera(), stacked = NewCamera();
            orthographic.orthographic = true;
            toTexture.targetTexture = new RenderTexture(2, 2, 0);
            sceneView.cameraType = CameraType.SceneView;
            sceneView.orthographic = true;
            // The cameras list is set while the object is inactive, so OnEnable sees it and hands
            // the stacked camera its buffer before any frame runs.
            GameObject rendererObject = new GameObject("Renderer");
            rendererObject.SetActive(false);
            rendererObject.AddComponent<DecalRenderer>().cameras = new[] { stacked };
            rendererObject.SetActive(true);
            Assert.Single(stacked.GetCommandBuffers(CameraEvent.BeforeLighting));

            foreach (Camera camera in new[] { orthographic, toTexture, sceneView })
            {
                Camera.onPostRender(camera);
            }
            Assert.Empty(orthographic.GetCommandBuffers(CameraEvent.BeforeLighting));
            Assert.Empty(toTexture.GetCommandBuffers(CameraEvent.BeforeLighting));
            // The scene view camera gets the buffer even though it is orthographic; the game's
            // orthographic camera and the camera that renders to a texture get none.
            Assert.Single(sceneView.GetCommandBuffers(CameraEvent.BeforeLighting));
        }
    }
}
