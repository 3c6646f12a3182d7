/*
 * Checks how DecalSystem's static registries treat decals made in code. A decal goes into a batch
 * in both the albedo and the normals layer dictionaries, the batch's per-decal arrays follow it,
 * and emptied layers and batches are removed. Batches split by material and once MAX_BATCH_SIZE
 * decals are reached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace EvveLor.Tests
{
    public class DecalSystemTests : SceneTest
    {
        private static readonly Vector3 one = new Vector3(1, 1, 1);

        [Fact]
        public void DecalFromCodeIsDrawnMovedBetweenLayersAndRemoved()
        {
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, Vector3.right);
            Decal decal = Decal.Intantiate(Atlas(), 1, new Vector3(1, 2, 3), rotation, new Vector3(2, 1, 2));
            DecalBatch albedo = DecalSystem.albedoLayers[0].Single();
            Assert.Same(decal, albedo.decals.Single());
            Assert.Same(decal, DecalSystem.normalsLayers[0].Single().decals.Single());
            Assert.Equal(Matrix4x4.TRS(new Vector3(1, 2, 3), rotation, new Vector3(2, 1, 2)), albedo.matrices[0]);
            // A decal made in code is expected to carry 1 in the third parameter.
            Assert.Equal(1, albedo.parameters[0].z);

            decal.color = new Color(0, 1, 0, 1);
            decal.UpdateRendering();
            // The new colour reaches the batch only through UpdateRendering.
            Assert.Equal(new Vector4(0, 1, 0, 1), albedo.colors[0]);

            decal.SwitchLayer(2);
            Assert.Equal(new[] { 2 }, DecalSystem.albedoLayers.Keys);
            // The move leaves no empty layer 0 behind in either dictionary.
            Assert.Equal(new[] { 2 }, DecalSystem.normalsLayers.Keys);

            decal.RemoveFromRendering();
            Assert.Empty(DecalSystem.albedoLayers);
            Assert.Empty(DecalSystem.normalsLayers);
            Assert.Empty(DecalSystem.decals);
        }

        [Fact]
        public void BatchesSplitByMaterialAndSizeAndCompactOnRemoval()
        {
            DecalAtlas atlas = Atlas();
            Decal first = Decal.Intantiate(atlas, 0, new Vector3(1, 0, 0), Quaternion.identity, one);
            Decal second = Decal.Intantiate(atlas, 1, new Vector3(2, 0, 0), Quaternion.identity, one);
            Decal.Intantiate(Atlas("Other"), 0, Vector3.zero, Quaternion.identity, one);
            List<DecalBatch> layer = DecalSystem.albedoLayers[0];
            Assert.Equal(2, layer.Count);
            // Two albedo batches, one per material, plus their two normals batches make 4.
            Assert.Equal(4, DecalSystem.batchCount);

            first.RemoveFromRendering();
            Assert.Same(second, layer[0].decals.Single());
            Assert.Equal(second.matrix, layer[0].matrices[0]);
            Assert.Equal(second.albedoUV, layer[0].albedoUVs[0]);
            // Removing the first decal compacts the batch: the second decal moves to slot 0, with
            // its matrix and UV, and its stored index follows it.
            Assert.Equal(0, second.albedoBatchIndex);

            // Starting at 1 because the second decal already fills one slot, this brings batch 0
            // to exactly MAX_BATCH_SIZE decals.
            for (int i = 1; i < DecalBatch.MAX_BATCH_SIZE; i++)
            {
                Decal.Intantiate(atlas, 0, Vector3.zero, Quaternion.identity, one);
            }
            Assert.Equal(2, layer.Count);
            Decal overflow = Decal.Intantiate(atlas, 0, Vector3.zero, Quaternion.identity, one);
            // Slot 1 holds the "Other" material's batch, so the full atlas batch spills into a new
            // one at index 2, and the count rises by one albedo and one normals batch.
            Assert.Same(overflow, layer[2].decals.Single());
            Assert.Equal(6, DecalSystem.batchCount);

            overflow.RemoveFromRendering();
            // The emptied overflow batch is dropped from both dictionaries.
            Assert.Equal(2, layer.Count);
            Assert.Equal(4, DecalSystem.batchCount);
        }
    }
}
