// An example program: it does the engine's part that Unity does for a scene, through the engine stand-in (stubs/UnityEngine).
// It makes the objects, runs one frame and prints what the camera's decal buffer recorded.
using System;
using EvveLor;
using UnityEngine;
using UnityEngine.Rendering;

// The camera is made first; the renderer, enabled next, picks cameras up only as they render.
Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
DecalRenderer renderer = new GameObject("Decal Renderer").AddComponent<DecalRenderer>();

DecalAtlas atlas = ScriptableObject.CreateInstance<DecalAtlas>();
atlas.material = new Material(Shader.Find("SC Decals/Decal")) { name = "Decals" };
atlas.albedoAtlas = new Texture2D(2, 2);
atlas.normalsAtlas = new Texture2D(2, 2);
// Each item names a part of the same atlas material, so decals of both items can share a batch.
atlas.items.Add(new DecalAtlas.AtlasItem { name = "Crack", albedoUV = new Vector4(0.5f, 0.5f, 0, 0), normalUV = new Vector4(0.5f, 0.5f, 0, 0) });
atlas.items.Add(new DecalAtlas.AtlasItem { name = "Stain", albedoUV = new Vector4(0.5f, 0.5f, 0.5f, 0), normalUV = new Vector4(0.5f, 0.5f, 0.5f, 0) });

GameObject floor = new GameObject("Floor");
floor.AddComponent<BoxCollider>();
floor.transform.position = new Vector3(0, -0.5f, 0);
floor.transform.localScale = new Vector3(10, 1, 10);

DecalProjector crack = AddProjector("Crack", 0, 0, new Vector3(0, 2, 0));
AddProjector("Stain", 1, 1, new Vector3(3, 0, 0));
// A decal made from code with no projector; it is drawn like the projected ones but is never
// aligned.
Decal.Intantiate(atlas, 1, new Vector3(-3, 0, 0), Quaternion.identity, new Vector3(1, 1, 1));
// This needs the floor collider above. The floor's top is at y = 0 (centre -0.5, height 1), so the
// projector at y = 2 comes down to y = 0.
crack.AutoAlign();

// Update, then the post-render callback, plays one engine frame. It is the callback that fills the
// camera's buffer.
renderer.Update();
Camera.onPostRender(camera);

foreach (CommandBuffer buffer in camera.GetCommandBuffers(CameraEvent.BeforeLighting))
{
    foreach (CommandBuffer.Command command in buffer.commands)
    {
        // Only draw calls carry a material; render-target and blit calls are skipped.
        if (command.material == null) { continue; }
        // With renderRoughness off, the renderer draws pass 1 before pass 0, so any pass but 0 is
        // named normals here.
        string pass = command.shaderPass == 0 ? "albedo" : "normals";
        Console.WriteLine($"{buffer.name}: {command.name}, pass {pass}, material {command.material.name}, count {command.count}");
    }
}
Console.WriteLine($"{crack.name} aligned at {crack.transform.position}, height {crack.transform.localScale.y}");

// Like the engine loading a scene: the fields are set before the projector is enabled
DecalProjector AddProjector(string name, int item, int layer, Vector3 position)
{
    GameObject gameObject = new GameObject(name);
    // The object stays inactive until the fields are set, so OnEnable sees the atlas and layer. A
    // projector enabled with no atlas registers nothing.
    gameObject.SetActive(false);
    gameObject.transform.position = position;
    DecalProjector projector = gameObject.AddComponent<DecalProjector>();
    projector.atlas = atlas;
    projector.atlasItemIndex = item;
    projector.layer = layer;
    projector.decal = new Decal { hasAlbedo = true, hasNormal = true };
    gameObject.SetActive(true);
    return projector;
}
