using System.Collections.Generic;
using UnityEngine;

namespace EvveLor
{
    /// <summary> A decal batch works to store decals with the same rendering information,
    /// and additionally system information such as GPU matricies and UV atlas coordinates </summary>
    public class DecalBatch
    {
        /// <summary> Maximum number of decals in a batch, 1023 is the max allowed by Unity for an instanced draw </summary>
        public const int MAX_BATCH_SIZE = 1023;
        /// <summary> Automatic batch id, based off a randomized unique number </summary>
        public int id = -1;

        // render data
        /// <summary> The material the batch is using for rendering, each batch can only handle one type of atlas + shader </summary>
        public Material material;
        /// <summary> Is this an albedo or normals batch? could potentially be used for depth maps </summary>
        public RenderType renderType;
        /// <summary> Require that batches with higher layer numbers are rendered on top of lower layer batches </summary>
        public int layer;


        // gpu data
        /// <summary> Where is each decal in space </summary>
        public Matrix4x4[] matrices;
        /// <summary> Which partition of the atlas texture is it using (Albedo) - this is copied from the atlas data </summary>
        public Vector4[] albedoUVs;
        /// <summary> Which partition of the atlas texture is it using (Normals) - this is copied from the atlas data </summary>
        public Vector4[] normalUVs;
        /// <summary> Various instance properties passed to the shader correlating to a decal </summary>
        public Vector4[] parameters;
        /// <summary> Color multiplier of each decal </summary>
        public Vector4[] colors;

        /// <summary> A list of decals that the batch is rendering </summary>
        public List<Decal> decals = new List<Decal>();

        /// <summary> Batches are always instantiated with a specific maximum size since the gpu matrices are prepared ahead of time </summary>
        public DecalBatch()
        {
            // Every array is allocated at full capacity so the instanced draw can pass it whole,
            // with decals.Count as the instance count. Slots past that count are ignored.
            matrices = new Matrix4x4[MAX_BATCH_SIZE];
            albedoUVs = new Vector4[MAX_BATCH_SIZE];
            normalUVs = new Vector4[MAX_BATCH_SIZE];
            parameters = new Vector4[MAX_BATCH_SIZE];
            colors = new Vector4[MAX_BATCH_SIZE];
        }


        /// <summary> Generates pseudo-random ID from a minimum to the maximum integer </summary>
        private static int GenerateUniqueID()
        {
            // The int overload excludes the upper bound, so ids lie in 1..int.MaxValue-1 and never
            // equal the unset -1. ValidateLayerAndBatch matches batches by id within one layer.
            return UnityEngine.Random.Range(1, int.MaxValue);
        }

        /// <summary> Batches, renders with the similar rendering layers & render types will be grouped in the rendering information.
        /// .decals containes all of the decal instances informat to be rendered, while the VectorN[] batches all store the
        /// gpu data. </summary>
        public static DecalBatch New(int layer, RenderType type, Material mat)
        {
            DecalBatch batch = new DecalBatch();
            // DecalSystem.ValidateLayerAndBatch decrements this when it drops an empty batch.
            DecalSystem.batchCount++;
            batch.id = GenerateUniqueID();
            batch.layer = layer;
            batch.renderType = type;
            batch.material = mat;
            return batch;
        }

        public enum RenderType
        {
            /// <summary>
            /// Unassigned is the value for a batch built with the plain constructor rather than
            /// New.
            /// </summary>
            Unassigned, Albedo, Normals
        }
    }
}
