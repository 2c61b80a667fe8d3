// Stand-in for the outside 3D text package's FlyingText: GetObject builds a 3D text object from a string, with the
// collider and rigidbody the package adds when set to (the scene's settings; WordsSceneManager relies on both).
using UnityEngine;

public static class FlyingText
{
    // The package gives every text object its one default material, so sharedMaterial is the same for all of them.
    static Material defaultMaterial;

    public static GameObject GetObject(string text)
    {
        if (defaultMaterial == null)
        {
            defaultMaterial = new Material(Shader.Find("Standard"));
            defaultMaterial.name = "FlyingText Default";
        }
        GameObject go = new GameObject(text);
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = defaultMaterial;
        TextMesh mesh = go.AddComponent<TextMesh>();
        mesh.text = text;
        go.AddComponent<BoxCollider>();
        go.AddComponent<Rigidbody>();
        return go;
    }
}
