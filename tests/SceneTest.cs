/*
 * The base of every decal test class. It resets the static decal registries, the live component
 * list and the camera callback before each test, and builds atlases, projectors and box colliders
 * the way the engine loads a scene. Because that state is static and shared, the assembly
 * attribute turns off parallel test runs.
 */
using EvveLor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvveLor.Tests
{
    /// <summary> Starts each test on an empty scene, and makes its objects as the engine loads them:
    /// fields set while the object is inactive, then Awake and OnEnable </summary>
    public abstract class SceneTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this reset runs before every test. Without
        /// it, decals, batches and handlers left over from an earlier test would leak into the next
        /// one.
        /// </summary>
        protected SceneTest()
        {
            DecalSystem.decals.Clear();
            DecalSystem.albedoLayers.Clear();
            DecalSystem.normalsLayers.Clear();
            DecalSystem.roughnessLayers.Clear();
            DecalSystem.batchCount = 0;
            DecalSystem.DynamicProjectors.Clear();
            UnityEngine.Object.liveComponents.Clear();
            Camera.onPostRender = null;
        }

        /// <summary>
        /// Two items, "Crack" at index 0 and "Stain" at index 1. A different material name puts the
        /// decals in a separate batch.
        /// </summary>
        protected static DecalAtlas Atlas(string materialName = "Decals")
        {
            DecalAtlas atlas = ScriptableObject.CreateInstance<DecalAtlas>();
            atlas.material = new Material(Shader.Find("SC Decals/Decal")) { name = materialName };
            atlas.albedoAtlas = new Texture2D(2, 2);
            atlas.normalsAtlas = new Texture2D(2, 2);
            atlas.items.Add(new DecalAtlas.AtlasItem { name = "Crack", albedoUV = new Vector4(0.5f, 0.5f, 0, 0), normalUV = new Vector4(0.5f, 0.5f, 0, 0.5f) });
            atlas.items.Add(new DecalAtlas.AtlasItem { name = "Stain", albedoUV = new Vector4(0.5f, 0.5f, 0.5f, 0), normalUV = new Vector4(0.5f, 0.5f, 0.5f, 0.5f) });
            return atlas;
        }

        /// <summary>
        /// The fields are set while the object is inactive, so the OnEnable that SetActive(true)
        /// triggers registers the decal with them already in place.
        /// </summary>
        protected static DecalProjector Projector(DecalAtlas atlas, int item = 0, int layer = 0, bool dynamic = false)
        {
            GameObject gameObject = new GameObject("Projector");
            gameObject.SetActive(false);
            DecalProjector projector = gameObject.AddComponent<DecalProjector>();
            projector.atlas = atlas;
            projector.atlasItemIndex = item;
            projector.layer = layer;
            projector.dynamic = dynamic;
            projector.decal = new Decal { hasAlbedo = true, hasNormal = true };
            gameObject.SetActive(true);
            return projector;
        }

        protected static GameObject Box(Vector3 position, Vector3 size)
        {
            GameObject box = new GameObject("Box");
            box.AddComponent<BoxCollider>();
            box.transform.position = position;
            box.transform.localScale = size;
            return box;
        }
    }
}
