using System.Collections.Generic;
using UnityEngine;

namespace EvveLor
{
    public class DecalSystem
    {
        /// <summary>
        /// Floor for the snapped local y scale in DecalProjector.
        /// </summary>
        public const float MIN_DECAL_HEIGHT = 0.5f;

        /// <summary> A list of all the current decal instances in use </summary>
        public static HashSet<Decal> decals = new HashSet<Decal>();
        /// <summary> Dictionary of albedo layers specifying a list of decal batches used to draw the scene </summary>
        public static SortedDictionary<int, List<DecalBatch>> albedoLayers = new SortedDictionary<int, List<DecalBatch>>();
        /// <summary> Dictionary of normals layers specifying a list of decal batches used to draw the scene </summary>
        public static SortedDictionary<int, List<DecalBatch>> normalsLayers = new SortedDictionary<int, List<DecalBatch>>();
        /// <summary> Dictionary of roughness layers specifying a list of decal batches used to draw the scene </summary>
        public static SortedDictionary<int, List<DecalBatch>> roughnessLayers = new SortedDictionary<int, List<DecalBatch>>();
        /// <summary> Count of the amount of batches in use </summary>
        public static int batchCount = 0;

        /// <summary> Adds a decal to the rendering queue. Decals that aren't in the render queue WILL NOT be drawn. </summary>
        public static void AddDecal(Decal decal)
        {
            // Routing uses the flags and decal.layer as they are now. A decal with neither flag
            // joins the set but is never drawn.
            if (decal.hasAlbedo) { AddToLayer(albedoLayers, decal, DecalBatch.RenderType.Albedo); }
            if (decal.hasNormal) { AddToLayer(normalsLayers, decal, DecalBatch.RenderType.Normals); }
            if (!decals.Contains(decal)) { decals.Add(decal); }
        }

        /// <summary> Removes a decal from the render queue. Decals that aren't in the render queue WILL NOT be drawn. </summary>
        public static void RemoveDecal(Decal decal)
        {
            // Each call is a no-op when the decal has no batch of that kind.
            RemoveDecalFromBatch(decal.albedoBatch, decal);
            RemoveDecalFromBatch(decal.normalsBatch, decal);
            decals.Remove(decal);
        }

        /// <summary> Updates each batch in the contianing decal with the decal's latest parameters. </summary>
        public static void UpdateDecal(Decal decal)
        {
            // Only writes to batches the decal is already in; it never adds.
            if (decal.hasAlbedo)
            {
                if (decal.albedoBatch != null) { UpdateBatch(decal.albedoBatch, decal); }
            }
            if (decal.hasNormal)
            {
                if (decal.normalsBatch != null) { UpdateBatch(decal.normalsBatch, decal); }
            }
        }

        /// <summary> Each batch must share information and be rendered in a specific layer. This method
        /// registers a decal machting the specified rendering path and layer, as well as adding it to
        /// the first sufficient batch sharing the current decal's atlas & rendering layers </summary>
        private static void AddToLayer(SortedDictionary<int, List<DecalBatch>> layers, Decal decal, DecalBatch.RenderType type)
        {
            bool isBeingAssigned = false;

            // the layer exists, we need to make sure we find the right batch to add it to!
            if (layers.ContainsKey(decal.layer))
            {
                // Only the entry whose key matches is used.
                foreach (var layer in layers)
                {
                    if (layer.Key == decal.layer)
                    {
                        foreach (var batch in layer.Value)
                        {
                            // Batches are shared by material, not by atlas, so atlases with the
                            // same material share batches.
                            if (batch.material == decal.atlas.material /* make sure the decal is using the same material and type (normal or albedo) */
                                && batch.renderType == type
                                && batch.decals.Count < DecalBatch.MAX_BATCH_SIZE
                                && !batch.decals.Contains(decal)) /*and there's enough batch space for the decal, and the decal isn't even in the batch to begin with..*/
                            {
                                AddDecalToBatch(batch, decal);
                                isBeingAssigned = true;
                                break;
                            }
                        }
                        // no batch found, adding a new one to take it's place
                        if (!isBeingAssigned)
                        {
                            // Reached when every batch in the layer is full or mismatched. For
                            // example, the 1024th decal with one material starts a second batch.
                            DecalBatch newBatch = DecalBatch.New(decal.layer, type, decal.atlas.material);
                            AddDecalToBatch(newBatch, decal);
                            isBeingAssigned = true;
                            layer.Value.Add(newBatch);
                        }
                    }
                }
            }
            // the layer doesn't exist yet, time to make one!
            else
            {
                List<DecalBatch> newLayer = new List<DecalBatch>();
                DecalBatch newBatch = DecalBatch.New(decal.layer, type, decal.atlas.material);
                AddDecalToBatch(newBatch, decal);
                isBeingAssigned = true;
                newLayer.Add(newBatch);
                layers.Add(decal.layer, newLayer);
            }

            if (!isBeingAssigned)
            {
                Debug.Log("Decal failed to batch", decal.parent);
            }

        }

        /// <summary> Clears a complete rendering layer of all batches </summary>
        private static void ClearLayer(int layerNum, SortedDictionary<int, List<DecalBatch>> layers)
        {
            // The layer is empty, so let's remove it
            layers.Remove(layerNum);
        }

        /// <summary> Add the decal to the specified batch, but also automatically sets gpu infromation by calling
        /// the writing the batch's data </summary>
        private static void AddDecalToBatch(DecalBatch batch, Decal decal)
        {
            // AddToLayer already checks the count, so this catches only other callers.
            if (batch.decals.Count >= DecalBatch.MAX_BATCH_SIZE)
            {
                Debug.LogWarning("Tried to add " + decal.name + " decal to batch that reached maximum size (" + DecalBatch.MAX_BATCH_SIZE + ")");
                return;
            }
            batch.decals.Add(decal);
            // The new decal is last in the list, so UpdateBatch writes it at index Count - 1.
            UpdateBatch(batch, decal);
        }

        /// <summary> Remvoes a decal from an albedo or normal batch, and additionally updates the gpu information while shifting
        /// the gpu arrays matching the decal's current index. Each decal that is shifted is updated with it's new array index </summary>
        private static void RemoveDecalFromBatch(DecalBatch batch, Decal decal)
        {
            // does decal has a batch assigned? if not, it's not registered in render
            if (batch == null) { return; }
            // A decal may sit in one albedo and one normals batch, each with its own index.
            int decalIndex = batch.renderType == DecalBatch.RenderType.Albedo ? decal.albedoBatchIndex : decal.normalsBatchIndex;
            // if the batch index is less than 0, the decal is not registered in the batch array
            if (decalIndex < 0) { return; }
            // List removal shifts later decals down one place; the loop at the end rewrites their
            // array slots.
            batch.decals.Remove(decal); // remove the decal from the batch
            batch.albedoUVs[decalIndex] = Vector4.zero;
            batch.normalUVs[decalIndex] = Vector4.zero;
            batch.parameters[decalIndex] = Vector4.zero;
            batch.matrices[decalIndex] = Matrix4x4.zero;
            batch.colors[decalIndex] = Color.clear;
            if (batch.renderType == DecalBatch.RenderType.Albedo)
            {
                // The batch is found through decal.layer, so the layer must not change before
                // removal.
                ValidateLayerAndBatch(albedoLayers, decal.layer, decal.albedoBatch);
                // Cleared so a second RemoveDecal does nothing.
                decal.albedoBatchIndex = -1;
                decal.albedoBatch = null;
            }
            if (batch.renderType == DecalBatch.RenderType.Normals)
            {
                ValidateLayerAndBatch(normalsLayers, decal.layer, decal.normalsBatch);
                decal.normalsBatchIndex = -1;
                decal.normalsBatch = null;
            }
            // update all the decals in the current batch
            foreach (var item in batch.decals)
            {
                // Rewrites every remaining decal at its new index. For example, removing B from
                // [A, B, C] zeroes slot 1, then C is written to slot 1; slot 2 keeps C's old data
                // but lies past the count.
                UpdateDecal(item);
            }
        }

        /// <summary> Validates that there's still decals in the layer, and that there is a valid batch obviously </summary>
        private static void ValidateLayerAndBatch(SortedDictionary<int, List<DecalBatch>> layers, int layerNum, DecalBatch batch)
        {
            if (layers.ContainsKey(layerNum))
            {
                // find all batches matching the specified id and remove them
                int batchIndex = layers[layerNum].FindIndex(b => b.id == batch.id);
                // The batch must be in this layer, otherwise FindIndex gives -1 and the indexer
                // throws.
                DecalBatch activeBatch = layers[layerNum][batchIndex];
                // remove the batch if it is empty
                if (activeBatch.decals.Count == 0)
                {
                    layers[layerNum].Remove(activeBatch);
                    // Mirrors the increment in DecalBatch.New.
                    batchCount--;
                }
                // If the layer is empty, we need to clear it:
                if (layers[layerNum].Count == 0)
                {
                    // Dropping the empty key keeps it out of drawing and sends the next add down
                    // the new-layer path.
                    ClearLayer(layerNum, layers);
                }
            }
        }

        /// <summary> Writes gpu data to a decal's already registered batch information. </summary>
        private static void UpdateBatch(DecalBatch batch, Decal decal)
        {
            // The list position is the array slot. IndexOf is linear, taking up to 1023 checks.
            int decalIndex = batch.decals.IndexOf(decal);
            if (decalIndex >= 0) /* if the decal is even in the batch */
            {
                batch.matrices[decalIndex] = decal.matrix; // set batch matrix
                batch.parameters[decalIndex] = decal.parameters;
                batch.colors[decalIndex] = decal.color;
                batch.albedoUVs[decalIndex] = decal.albedoUV;
                batch.normalUVs[decalIndex] = decal.normalUV;
                if (batch.renderType == DecalBatch.RenderType.Albedo)
                {
                    // Cached so removal knows which slot to clear without searching.
                    decal.albedoBatchIndex = decalIndex;
                    decal.albedoBatch = batch;
                }
                if (batch.renderType == DecalBatch.RenderType.Normals)
                {
                    decal.normalsBatchIndex = decalIndex;
                    decal.normalsBatch = batch;
                }
            }
            else
            {
                Debug.LogError("Decal is updating batch it's not in", decal.parent);
            }
        }


        // MESH DATA
        private static Mesh _DecalMesh;

        /// <summary>
        /// Builds a box 1 wide, 0.5 tall and 1 deep, centred on the origin.
        /// </summary>
        private static Mesh CreateDecalMesh()
        {
            Mesh mesh = new Mesh();
            mesh.name = "DecalMesh";

            Vector3[] points = new Vector3[8];
            points[0] = new Vector3(-0.5f, -0.25f, +0.5f);
            points[1] = new Vector3(+0.5f, -0.25f, +0.5f);
            points[2] = new Vector3(+0.5f, -0.25f, -0.5f);
            points[3] = new Vector3(-0.5f, -0.25f, -0.5f);
            points[4] = new Vector3(-0.5f, +0.25f, +0.5f);
            points[5] = new Vector3(+0.5f, +0.25f, +0.5f);
            points[6] = new Vector3(+0.5f, +0.25f, -0.5f);
            points[7] = new Vector3(-0.5f, +0.25f, -0.5f);

            // Four vertices per face, 24 in all, so each face carries its own flat normal.
            Vector3[] vertices = new Vector3[]
            {
            // Bottom, left, front
            points[0],points[1],points[2],points[3],points[7],points[4],points[0],points[3],points[4],points[5],points[1],points[0],
            // Back, right, top
            points[6],points[7],points[3],points[2],points[5],points[6],points[2],points[1],points[7],points[6],points[5],points[4]
            };

            Vector3 norUp = Vector3.up, norDown = Vector3.down, norFront = Vector3.forward, norBack = Vector3.back, norLeft = Vector3.left, norRight = Vector3.right;
            Vector3[] normales = new Vector3[]{
            // Bottom, left, front
            norDown,norDown,norDown,norDown,norLeft,norLeft,norLeft,norLeft,norFront,norFront,norFront,norFront,
            // Back, right, top
            norBack,norBack,norBack,norBack,norRight,norRight,norRight,norRight,norUp,norUp,norUp,norUp
        };

            // Two triangles per face over its four vertices, e.g. (3,1,0) and (3,2,1) for the
            // bottom.
            int[] triangles = new int[]
            {
            3,1,0,3,2,1,
            7,5,4,7,6,5,
            11,9,8,11,10,9,
            15,13,12,15,14,13,
            19,17,16,19,18,17,
            23,21,20,23,22,21
            };

            // Vertices go in before triangles because Unity rejects triangle indices beyond the
            // vertex count.
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.normals = normales;

            // Bounds come out as ±0.5, ±0.25, ±0.5, and SnapDecalToGeometry reads them.
            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary> Mesh used for drawing decals - a box of 1 x 0.5 x 1 units </summary>
        public static Mesh DecalMesh
        {
            get
            {
                // Unity's null check is also true for a destroyed mesh, so the mesh is rebuilt in
                // that case.
                if (_DecalMesh == null)
                {
                    _DecalMesh = CreateDecalMesh();
                }
                return _DecalMesh;
            }
        }

        /// <summary> A list of projectors where <see cref="DecalProjector.dynamic"/> is set to true </summary>
        public static List<DecalProjector> DynamicProjectors = new List<DecalProjector>();
    }
}
