/*
 * Feeds loudness through a curve into the _Volume property of two shared materials every frame.
 * DoRandomize gives each mesh using either material a copied mesh with one random vertex color.
 * That color is shared by all meshes under the same ancestor, meaning the child of this object or
 * the scene root.
 */
using System.Collections.Generic;
using UnityEngine;

public class WhaleTalkerController : MonoBehaviour {

    public AudioSourceLoudness Loudness;
    public AnimationCurve LoudnessCurve;
    public Material ScreenMat, GlowMat;

    int volId;
    private void Awake()
    {
        // Caching the property ID avoids a string lookup on each SetFloat call.
        volId = Shader.PropertyToID("_Volume");
    }

    // Update is called once per frame
    void Update () {
        var value = LoudnessCurve.Evaluate(Loudness.lerpLoudness);
        ScreenMat.SetFloat(volId, value);
        GlowMat.SetFloat(volId, value);
    }

    public void DoRandomize()
    {
        Dictionary<Transform, Color> values = new Dictionary<Transform, Color>();

        foreach (var meshren in FindObjectsOfType<MeshRenderer>())
        {
            if (meshren.sharedMaterial != GlowMat && meshren.sharedMaterial != ScreenMat)
                continue;

            var t = meshren.transform;
            // Climbs to the ancestor directly under this object, or to the scene root if this
            // object is not above it, so related meshes share one color key.
            while (t.parent != null && t.parent != transform)
                t = t.parent;

            Debug.Log("Sync transform = " + t);

            // A color is rolled for every renderer, but only the first one for each ancestor is
            // kept.
            var col = UnityEngine.Random.ColorHSV();
            if (values.ContainsKey(t))
                col = values[t];
            else
                values.Add(t, col);

            var m = meshren.GetComponent<MeshFilter>();
            // The copy carries only positions, normals, the first UV set, triangles and the new
            // colors; other mesh data such as tangents are not copied.
            var newMesh = new Mesh();
            var verts = new Vector3[m.sharedMesh.vertexCount];
            var indices = new int[m.sharedMesh.triangles.Length];
            var normals = new Vector3[m.sharedMesh.vertexCount];
            var colors = new Color[m.sharedMesh.vertexCount];
            var uvs = new Vector2[m.sharedMesh.uv.Length];
            for (var count = 0; count < m.sharedMesh.vertexCount; count++)
            {
                verts[count] = m.sharedMesh.vertices[count];
                normals[count] = m.sharedMesh.normals[count];
                colors[count] = col;
            }
            for (int count = 0; count < m.sharedMesh.uv.Length; count++)
            {
                uvs[count] = m.sharedMesh.uv[count];
            }
            for (var count = 0; count < m.sharedMesh.triangles.Length; count++)
            {
                indices[count] = m.sharedMesh.triangles[count];
            }

            newMesh.vertices = verts;
            newMesh.triangles = indices;
            newMesh.normals = normals;
            newMesh.colors = colors;
            newMesh.uv = uvs;

            m.sharedMesh = newMesh;
        }
    }
}
