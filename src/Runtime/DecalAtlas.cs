using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvveLor
{
    /// <summary> Scriptable Object used to store decal atlas information, most importantly
    /// the atlas textures (Albedo & Normals). </summary>
    public class DecalAtlas : ScriptableObject
    {
        /// <summary> An atlas item stores information about a decal inside the atlas,
        /// this structure MUST be replicated in the atlas generator. </summary>
        [Serializable]
        public class AtlasItem
        {
            /// <summary>
            /// DecalProjector auto-naming uses this as the game object's name prefix.
            /// </summary>
            public string name;
            public int downsampleFactor;
            /// <summary>
            /// Decal.SetProperties copies this into each decal, so existing decals see a change
            /// only after that runs again.
            /// </summary>
            public Vector4 albedoUV;
            /// <summary>
            /// Copied into decals the same way as albedoUV.
            /// </summary>
            public Vector4 normalUV;
        }

        /// <summary> Material to be used by instances that use this atlas </summary>
        public Material material;

        /// <summary> Array of decal names used for editor purposes </summary>
        public string[] itemNames;

        /// <summary> Albedo (Diffuse) Texture atlas </summary>
        [SerializeField] private Texture2D _albedoAtlas;
        /// <summary> Normals Texture atlas </summary>
        [SerializeField] private Texture2D _normalsAtlas;

        /// <summary> Albedo (Diffuse) texture atlas </summary>
        public Texture2D albedoAtlas { get => _albedoAtlas; set => _albedoAtlas = value; }
        /// <summary> Normal mapping if requested </summary>
        public Texture2D normalsAtlas { get => _normalsAtlas; set => _normalsAtlas = value; }
        /// <summary> List of specific decals within the atlas to be used by instances </summary>
        public List<AtlasItem> items = new List<AtlasItem>();

        /// <summary> Max resolution of the Albedo texture, this is used to scale the UV coordinates </summary>
        public int maxAlbedoSize = 2;

        /// <summary> Max resolution of the Normal texture, this is used to scale the UV coordinates </summary>
        public int maxNormalSize = 2;
    }
}
