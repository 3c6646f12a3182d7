using System;
using UnityEngine;

namespace EvveLor
{
    /// <summary> A decal is an instance object that stores all of the data to be rendered, it also
    /// interfaces directly with the decal system </summary>
    [System.Serializable]
    public class Decal
    {

        public string name;

        /// <summary> The atlas to pull information from </summary>
        public DecalAtlas atlas;
        /// <summary> Makes sure the decal has an albedo, otherwise the system skips it </summary>
        public bool hasAlbedo;
        /// <summary> Makes sure the decal has an normal map, otherwise the system skips it </summary>
        public bool hasNormal;
        /// <summary> The specific item in the atlas to use </summary>
        public int atlasItemIndex;
        /// <summary> Rendering layer, layer "0" is always rendered first, each layer above renders on top of the previous one. </summary>
        [Range(0, 8)] public int layer;

        /// <summary> The current batch the albedo instance is rendered in </summary>
        [NonSerialized] public DecalBatch albedoBatch;
        /// <summary> The current batch the normals instance is rendered in </summary>
        [NonSerialized] public DecalBatch normalsBatch;

        /// <summary> The current batch index for the albedo, or -1 when not yet added </summary>
        [NonSerialized] public int albedoBatchIndex = -1;
        /// <summary> The current batch index for the normals, or -1 when not yet added </summary>
        [NonSerialized] public int normalsBatchIndex = -1;

        /// <summary> The game object the decal is attached to </summary>
        public GameObject parent;
        /// <summary> Tranformation matrix to be drawn with </summary>
        public Matrix4x4 matrix;
        /// <summary> Color multiplier </summary>
        public Color color;
        /// <summary> UV data for the albedo, taken directly from the atlas </summary>
        public Vector4 albedoUV;
        /// <summary> UV data for the normals, taken directly from the atlas </summary>
        public Vector4 normalUV;
        /// <summary> Shader parameters (normalStrength, roughness, hasAlbedo, snow override) </summary>
        public Vector4 parameters;

        /// <summary> The atlas item the decal uses </summary>
        public DecalAtlas.AtlasItem AtlasItem
        {
            get
            {
                // Each guard returns null instead of indexing past the list or into a missing
                // atlas, so callers null-check the result.
                if (atlas == null) { return null; }
                if (atlas.items.Count == 0) { return null; }
                if (atlasItemIndex >= atlas.items.Count) { return null; }
                if (atlas.items[atlasItemIndex] == null) { return null; }
                return atlas.items[atlasItemIndex];
            }
        }



        /// <summary>
        /// The atlas must be non-null, because its textures are read here before SetProperties does
        /// its own check.
        /// </summary>
        public static Decal Intantiate(DecalAtlas atlas, int atlasItemIndex, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Decal decal = new Decal();
            decal.matrix = Matrix4x4.TRS(position, rotation, scale);
            // The flags are set before SetProperties because parameters.z is derived from
            // hasAlbedo. They are also set before AddToRendering because AddDecal only batches the
            // passes whose flag is set.
            decal.hasAlbedo = atlas.albedoAtlas != null;
            decal.hasNormal = atlas.normalsAtlas != null;
            // Defaults are white, full normal strength, full roughness and no snow override.
            decal.SetProperties(atlas, atlasItemIndex, decal.matrix, Color.white, 1f, 1f, false);
            decal.AddToRendering();
            return decal;
        }

        /// <summary> Adds the decal to the rendering queue (call on enable) </summary>
        public void AddToRendering()
        {
            DecalSystem.AddDecal(this);
        }

        /// <summary> Updates the decal's rendering properties in the rendering queue </summary>
        public void UpdateRendering()
        {
            DecalSystem.UpdateDecal(this);
        }

        /// <summary> Removes the decal from the rendering queue (call on disable) </summary>
        public void RemoveFromRendering()
        {
            DecalSystem.RemoveDecal(this);
        }

        /// <summary> Move the decal between layers by removing it, changing the layer number & readding it. </summary>
        public void SwitchLayer(int layerNum)
        {
            if (layerNum == layer) { return; }
            // Removal must run while layer still holds the old value, since batch cleanup looks
            // the layer up through decal.layer.
            RemoveFromRendering();
            layer = layerNum;
            AddToRendering();
        }

        /// <summary> Applies th specified atlas details to the decal, copies information and all. </summary>
        public void SetProperties(DecalAtlas atlas, int atlasItemIndex, Matrix4x4 matrix, Color color, float normalStrength, float roughness, bool overrideSnow)
        {
            if (!atlas) { return; }
            // An out-of-range index falls back to 0. With an empty atlas the item is still null,
            // and the method stops below.
            if (atlasItemIndex >= atlas.items.Count) { atlasItemIndex = 0; }
            this.atlas = atlas;
            this.atlasItemIndex = atlasItemIndex;
            this.matrix = matrix;
            // Atlas, index and matrix are already written at this point, so a missing item leaves
            // color, UVs and parameters at their previous values.
            if (AtlasItem == null) { return; }
            this.color = color;
            this.albedoUV = AtlasItem.albedoUV;
            this.normalUV = AtlasItem.normalUV;
            // For strength 0.5, roughness 1, an albedo and no snow override, this is (0.5, 1, 1,
            // 0).
            this.parameters = new Vector4(normalStrength, roughness, hasAlbedo ? 1 : 0, overrideSnow ? 1 : 0);
        }
    }
}
