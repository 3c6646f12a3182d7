/*
 * Checks DecalProjector: registration on enable and removal on disable, re-registration after its
 * fields change, what happens with a missing atlas or an item index past the end, dynamic
 * projectors following their transform on the renderer's Update, OnValidate, and placement against
 * box colliders through AutoAlign and DragAlign. Projectors are built through SceneTest.Projector,
 * with their fields set before OnEnable.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace EvveLor.Tests
{
    public class ProjectorTests : SceneTest
    {
        [Fact]
        public void ProjectorRegistersItsDecalInItsLayerUntilDisabled()
        {
            DecalAtlas atlas = Atlas();
            DecalProjector projector = Projector(atlas, item: 1, layer: 2);
            // Enabling alone is expected to put the decal into the batch of layer 2.
            Assert.Same(projector.decal, DecalSystem.albedoLayers[2].Single().decals.Single());

            projector.transform.position = new Vector3(1, 2, 3);
            projector.color = new Color(1, 0, 0, 1);
            projector.normalStrength = 0.25f;
            projector.roughness = 0.75f;
            projector.overrideSnow = true;
            projector.layer = 3;
            // None of the changes above are expected to reach the batches until ReRegisterDecal,
            // which also moves the decal from layer 2 to layer 3.
            projector.ReRegisterDecal();
            Assert.Equal(new[] { 3 }, DecalSystem.albedoLayers.Keys);
            Assert.Equal(new[] { 3 }, DecalSystem.normalsLayers.Keys);
            foreach (DecalBatch batch in new[] { DecalSystem.albedoLayers[3].Single(), DecalSystem.normalsLayers[3].Single() })
            {
                Assert.Equal(projector.transform.localToWorldMatrix, batch.matrices[0]);
                Assert.Equal(atlas.items[1].albedoUV, batch.albedoUVs[0]);
                Assert.Equal(atlas.items[1].normalUV, batch.normalUVs[0]);
                Assert.Equal(new Vector4(1, 0, 0, 1), batch.colors[0]);
                // normalStrength and roughness are expected in the first two parameters.
                Assert.Equal(new Vector4(0.25f, 0.75f, 1, 1), batch.parameters[0]);
            }

            projector.enabled = false;
            Assert.Empty(DecalSystem.albedoLayers);
            Assert.Empty(DecalSystem.normalsLayers);
            // Disabling the component empties every layer and brings the batch count back to zero.
            Assert.Equal(0, DecalSystem.batchCount);
            projector.enabled = true;
            Assert.Single(DecalSystem.albedoLayers);
            projector.gameObject.SetActive(false);
            // Deactivating the game object unregisters the decal as well, just as disabling the
            // component does.
            Assert.Empty(DecalSystem.albedoLayers);
        }

        [Fact]
        public void ProjectorWithoutAtlasRegistersNothingAndAnItemPastTheEndIsItemZero()
        {
            Projector(null);
            // A projector with no atlas adds no decal.
            Assert.Empty(DecalSystem.decals);

            DecalAtlas atlas = Atlas();
            Projector(atlas, item: 5);
            // With two items in the atlas, item 5 is expected to fall back to item 0's UVs.
            Assert.Equal(atlas.items[0].albedoUV, DecalSystem.albedoLayers[0].Single().albedoUVs[0]);
        }

        [Fact]
        public void DynamicProjectorFollowsItsTransformOnUpdate()
        {
            DecalProjector projector = Projector(Atlas(), dynamic: true);
            DecalRenderer renderer = new GameObject("Renderer").AddComponent<DecalRenderer>();
            DecalBatch batch = DecalSystem.albedoLayers[0].Single();

            projector.transform.position = new Vector3(4, 0, 0);
            renderer.Update();
            Matrix4x4 moved = projector.transform.localToWorldMatrix;
            // A dynamic projector's new matrix reaches the batch on the renderer's Update.
            Assert.Equal(moved, batch.matrices[0]);

            projector.SetDynamic(false);
            projector.transform.position = new Vector3(8, 0, 0);
            renderer.Update();
            // Once no longer dynamic, the projector leaves the batch at its last matrix even after
            // it moves.
            Assert.Equal(moved, batch.matrices[0]);

            projector.SetDynamic(true);
            projector.enabled = false;
            // Disabling is expected to drop the projector from DynamicProjectors even while it is
            // dynamic.
            Assert.Empty(DecalSystem.DynamicProjectors);
        }

        [Fact]
        public void OnValidateRenamesAfterTheNewItemAndAppliesDynamic()
        {
            DecalProjector projector = Projector(Atlas(), item: 0, layer: 1);
            projector.autoName = true;
            projector.atlasItemIndex = 1;
            projector.dynamic = true;
            // OnValidate is called by message, as the editor does, after fields were changed
            // without re-registering.
            projector.SendMessage("OnValidate");

            // The expected name is built from the new item's name and the layer.
            Assert.Equal("Stain (Decal) [Layer 1]", projector.name);
            Assert.Equal(projector.atlas.items[1].albedoUV, DecalSystem.albedoLayers[1].Single().albedoUVs[0]);
            Assert.Contains(projector, DecalSystem.DynamicProjectors);
        }

        [Fact]
        public void AutoAlignSitsOnTheFloorAndDragAlignOnThePointGiven()
        {
            // A floor whose top face is at y 0, since the centre is at -0.5 and the height is 1.
            Box(new Vector3(0, -0.5f, 0), new Vector3(10, 1, 10));
            DecalProjector projector = Projector(Atlas());
            projector.transform.position = new Vector3(-2, 3, 1);
            projector.AutoAlign();
            Assert.True(projector.transform.position == new Vector3(-2, 0, 1));
            Assert.True(projector.transform.up == Vector3.up);
            // Dropping straight down from y 3 onto the floor, the projector is expected to sit at
            // y 0, point up along the face normal and get a height of 0.5.
            Assert.Equal(0.5f, projector.transform.localScale.y);
            Assert.Equal(projector.transform.localToWorldMatrix, DecalSystem.albedoLayers[0].Single().matrices[0]);

            Box(new Vector3(0, 5, 5), new Vector3(10, 10, 1));
            // The wall spans z 4.5 to 5.5, so the point given lies on its front face, and
            // Vector3.back is that face's normal.
            projector.DragAlign(new Vector3(1, 2, 4.5f), Vector3.back);
            Assert.True(projector.transform.position == new Vector3(1, 2, 4.5f));
            Assert.True(projector.transform.up == Vector3.back);
        }

        [Fact]
        public void AutoAlignStretchesTheHeightOverAStep()
        {
            Box(new Vector3(-5, -0.5f, 0), new Vector3(10, 1, 10));
            // The left floor's top is at y 0 up to x 0, and the right floor's top is one unit
            // lower from there on.
            Box(new Vector3(5, -1.5f, 0), new Vector3(10, 1, 10));
            DecalProjector projector = Projector(Atlas());
            projector.transform.position = new Vector3(-0.25f, 3, 0);
            projector.AutoAlign();
            Assert.True(projector.transform.position == new Vector3(-0.25f, 0, 0));
            // A quarter unit from the edge, the height is expected to be 1.25 rather than the 0.5
            // of a flat floor; the check uses four decimal places.
            Assert.Equal(1.25f, projector.transform.localScale.y, 4);
        }

        [Fact]
        public void RefreshDecalsReRegistersEveryProjector()
        {
            DecalProjector first = Projector(Atlas()), second = Projector(Atlas());
            DecalRenderer renderer = new GameObject("Renderer").AddComponent<DecalRenderer>();
            first.layer = 1;
            second.layer = 2;
            // The layers were changed without re-registering, so only RefreshDecals is expected to
            // apply them, and the keys come out as 1 then 2.
            renderer.SendMessage("RefreshDecals");
            Assert.Equal(new[] { 1, 2 }, DecalSystem.albedoLayers.Keys);
        }
    }
}
