using UnityEngine;

namespace EvveLor
{
    /// <summary>
    /// Lets OnEnable, OnDisable and OnValidate run in the editor, so decals appear without entering
    /// play mode.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("SC Decals/Decal Projector")]
    public class DecalProjector : MonoBehaviour
    {
        // public per decal
        [ColorUsage(true, true)] public Color color = Color.white;
        [Range(0f, 1f)] public float normalStrength = 0.5f;
        [Range(0f, 1f)] public float roughness = 1f;

        /// <summary> The decal instance rendered by this projector </summary>
        public Decal decal;

        // atlas stuff
        /// <summary> Each projector has a target atlas </summary>
        [SerializeField, Attributes.AtlasPicker] public DecalAtlas atlas;
        /// <summary> Projectors can use any item in the connected atlas </summary>
        public int atlasItemIndex;

        /// <summary>
        /// Copied to the decal only in RegisterDecal, so a change takes effect on re-registration.
        /// </summary>
        [Range(0, 4)] public int layer;

        [Tooltip("When set, the decal's properties are updated every frame. Note that movement will not be smooth!\n\nYou can also call the UpdateProperties() function manually")]
        public bool dynamic;

        [Tooltip("Automatically names the object based on the chosen decal")] public bool autoName;

        /// <summary> Passed to the shader as the snow override flag </summary>
        public bool overrideSnow;



        private RaycastHit hit;

        public void OnEnable()
        {
            if (decal == null) { decal = new Decal(); }
            // Properties are written before registering so the decal enters its batches with the
            // current atlas, matrix and UVs. Updating a decal that is not yet batched writes
            // nothing.
            UpdateDecal();
            RegisterDecal();
            SetDynamic(dynamic);
        }

        public void OnDisable()
        {
            UnRegisterDecal();
            SetDynamic(false);
        }

        /// <summary> Re-registration handles re-writing the gpu data when modifying properties such as layer
        /// etc. Primarily used for in-editor changes </summary>
        [ContextMenu("Re-register")]
        public void ReRegisterDecal()
        {
            UpdateDecal();
            UnRegisterDecal();
            RegisterDecal();
        }

        /// <summary> Registers the decal and adds it to the first batch available </summary>
        public void RegisterDecal()
        {
            if (!enabled) { return; }
            if (!gameObject.activeInHierarchy) { return; }
            if (atlas == null) { return; }
            // The layer is copied only after any removal, because removal finds batches through
            // the decal's old layer.
            if (decal != null) { decal.layer = layer; decal.AddToRendering(); }
        }

        /// <summary> Removes the decal and updates the rendering </summary>
        public void UnRegisterDecal()
        {
            if (decal != null) { decal.RemoveFromRendering(); }
        }

        /// <summary> Validates changes made in the editor and updates the decal </summary>
        void OnValidate()
        {
            // Objects in no loaded scene, such as prefab assets, have a null scene name and are
            // skipped.
            if (gameObject.scene.name == null) { return; }
            if (!atlas) { return; }
            SetDynamic(dynamic);
            UpdateDecal();
            SetName();
        }

        /// <summary> Renames the "game object" the decal is attached to </summary>
        private void SetName()
        {
            if (autoName && decal.AtlasItem != null)
            {
                name = decal.AtlasItem.name + " (Decal) [Layer " + decal.layer + "]";
            }
        }

        /// <summary> When dynamic decals are enabled, the <see cref="DecalRenderer"/> will call
        /// <see cref="DecalProjector.UpdateDecal"/> every frame </summary>
        public void SetDynamic(bool state)
        {
            if (state == true)
            {
                // The Contains checks keep each projector in the list at most once, so it is
                // updated once per frame.
                if (!DecalSystem.DynamicProjectors.Contains(this))
                {
                    DecalSystem.DynamicProjectors.Add(this);
                }
            }
            else
            {
                if (DecalSystem.DynamicProjectors.Contains(this))
                {
                    DecalSystem.DynamicProjectors.Remove(this);
                }
            }
        }

        /// <summary> Updates the decal in the rendering system with relevant information (parameters, etc) </summary>
        public void UpdateDecal()
        {
            if (!enabled) { return; }
            if (!gameObject.activeInHierarchy) { return; }
            decal.parent = gameObject;
            decal.name = name;
            // The full world matrix is used, so transform scale sizes the 1 x 0.5 x 1 box
            // directly; a y scale of 2 gives 1 unit of depth.
            decal.SetProperties(atlas, atlasItemIndex, transform.localToWorldMatrix, color, normalStrength, roughness, overrideSnow);
            decal.UpdateRendering();
        }

        /// <summary> Automatically fits the decal span to the selected object, as well squashing
        /// height to thinly fit uneven terrain. </summary>
        [ContextMenu("Optimize height")]
        public void AutoAlign()
        {
            SnapDecalToGeometry(Vector3.zero, Vector3.zero);
            UpdateDecal();
        }

        /// <summary> Drag modifier for the decal editor, it extracts the intersecting
        /// triangle normal and the collider position to assist in the decal fit snap</summary>
        public void DragAlign(Vector3 worldPos, Vector3 normal)
        {
            SnapDecalToGeometry(worldPos, normal);
            UpdateDecal();
        }

        private void SnapDecalToGeometry(Vector3 worldPos, Vector3 normal)
        {
            Vector3 selectedPos = transform.position;
            Vector3 selectedDir = -transform.up;
            // Vector3.zero doubles as "not given", so a point exactly at the world origin falls
            // back to the transform position.
            if (worldPos != Vector3.zero) { selectedPos = worldPos; }
            if (normal != Vector3.zero) { selectedDir = -normal; }

            Bounds DecalBounds = DecalSystem.DecalMesh.bounds;
            float DecalMaxY = DecalBounds.max.y;

            // center raycast #1
            if (Physics.Raycast(selectedPos, selectedDir, out hit, 10f, -1, QueryTriggerInteraction.Ignore))
            {
                if (hit.transform == null)
                {
                    return;
                }
                // The projector is moved and rotated before the outline points are built, so those
                // points use the new transform. selectedDir keeps its earlier value.
                transform.position = hit.point;
                transform.up = hit.normal;
            }

            // outline raycasts #1,2,3,4
            Vector3[] outlinePoints = new Vector3[]{
                transform.TransformPoint(new Vector3(0, DecalMaxY, 0)),
                transform.TransformPoint(new Vector3(DecalBounds.min.x, DecalMaxY, DecalBounds.min.z)),
                transform.TransformPoint(new Vector3(DecalBounds.min.x, DecalMaxY, DecalBounds.max.z)),
                transform.TransformPoint(new Vector3(DecalBounds.max.x, DecalMaxY, DecalBounds.max.z)),
                transform.TransformPoint(new Vector3(DecalBounds.max.x, DecalMaxY, DecalBounds.min.z)),
            };

            // Starts at the minimum so flat ground still gets some depth. The longest hit from the
            // top centre or corners wins, with rays reaching DecalMaxY * 10, which is 2.5 units
            // for the box.
            float maxY = DecalSystem.MIN_DECAL_HEIGHT;
            foreach (var outlinePoint in outlinePoints)
            {
                if (Physics.Raycast(outlinePoint, selectedDir, out hit, DecalMaxY * 10f, -1, QueryTriggerInteraction.Ignore))
                {
                    if (hit.distance > maxY) { maxY = hit.distance; }
                }
            }
            // The world-space hit distance becomes the local y scale. A 1.2 hit gives scale 1.2,
            // which is 0.6 units of box height before parent scaling.
            transform.localScale = new Vector3(transform.localScale.x, maxY, transform.localScale.z);
        }
    }
}
