/*
 * Declares two Unity property attributes for tagging serialized fields: the atlas picker, used on
 * DecalProjector.atlas, and a decal picker that stores a field name.
 */
using UnityEngine;

namespace EvveLor
{
    public class Attributes
    {
        public class DecalPickerAttribute : PropertyAttribute
        {
            /// <summary>
            /// Stored exactly as passed to the constructor; nothing here checks that the name is
            /// null or matches a real field.
            /// </summary>
            public string atlasFieldName;
            public DecalPickerAttribute(string atlasFieldName)
            {
                this.atlasFieldName = atlasFieldName;
            }
        }
        public class AtlasPickerAttribute : PropertyAttribute
        {
        }
    }
}
