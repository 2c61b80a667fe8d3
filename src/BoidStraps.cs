/*
 * Builds a procedural mesh of two mirrored strap tubes and animates them through shader properties
 * driven by camera distance. The mesh is static, so every instance shares it. BuildStraps
 * (re)creates it along with the renderer components, and Awake reuses it. Activate and StartGrab
 * record reference distances to the main camera. Each update turns the current distance, or a
 * short removal timer after Deactivate, into progress values that are fed through animation curves
 * into a per-renderer property block.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BoidStraps : MonoBehaviour {

    public Material StrapMat;

    public Color VertColor;

    /// <summary>
    /// Shared by every BoidStraps instance; rebuilding it for one instance changes the strap
    /// geometry for all of them.
    /// </summary>
    static Mesh m;

    [SerializeField, HideInInspector]
    MeshRenderer mRenderer;
    [SerializeField, HideInInspector]
    MeshFilter mFilter;
    public int NLengthSubdivs;
    public float StrapLength;
    public float StrapThickness;
    public float StrapHeight;

    public Vector3 RightStrapOrigin;

    public AnimationCurve ExtensionAnimCurve;
    public AnimationCurve FlareAnimCurve;
    public AnimationCurve ConvergenceAnimCurve;

    MaterialPropertyBlock block;
    int extensionAmtId;
    int convergenceAmtId;
    int flareAmtId;


    [Range(0, 1)]
    public float ExtendProgress;

    [Range(0, 1)]
    public float GrabProgress;



    bool isActive;
    float extendStartDistance;
    float grabStartDistance;
    bool removing;
    float removingProgress;

    public void BuildStraps()
    {

        if (mRenderer == null)
        {
            mRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        if (mFilter == null)
        {
            mFilter = gameObject.AddComponent<MeshFilter>();
        }

        // The old shared mesh is destroyed before a new one is generated, so repeated builds in
        // the editor do not leave stray meshes behind.
        if (m != null)
            DestroyImmediate(m);

        GenerateMesh();

        mRenderer.sharedMaterial = StrapMat;
        mFilter.sharedMesh = m;

        // The left strap origin is the right one mirrored across x, which matches the geometry
        // made in GenerateMesh.
        StrapMat.SetVector("_RightStrapOrigin", new Vector4(RightStrapOrigin.x, RightStrapOrigin.y, RightStrapOrigin.z, 1));
        StrapMat.SetVector("_LeftStrapOrigin", new Vector4(RightStrapOrigin.x * -1, RightStrapOrigin.y, RightStrapOrigin.z, 1));
    }

    void GenerateMesh()
    {

        m = new Mesh();

        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();
        List<Vector2> uvs = new List<Vector2>();

        // Pass 0 builds the right strap at RightStrapOrigin, and pass 1 builds the left strap with
        // x negated.
        for (int s = 0; s < 2; s++)
        {
            Vector3 strapOrigin = RightStrapOrigin;
            if (s == 1)
                strapOrigin.x *= -1;

            for (int l = 0; l < NLengthSubdivs; l++)
            {
                //Generate two circles of fixed thickness. later, progression functions will morph it into 
                //whatever weird shape we want

                float ratio = l / (NLengthSubdivs - 1f);
                // ratio needs NLengthSubdivs of at least 2. With 5 subdivisions it steps 0, 0.25,
                // 0.5, 0.75, 1, moving each ring back along -z by ratio times StrapLength.
                Vector3 point = strapOrigin + ratio * Vector3.back * StrapLength;
                int baseVertIndex = verts.Count;
                Vector3 rightOffset = Vector3.right * StrapThickness * 0.5f;
                Vector3 upOffset = Vector3.up * StrapHeight * 0.5f;

                // Each ring has 8 vertices, two at each corner of a rectangle StrapThickness wide
                // and StrapHeight tall. The uv y value carries the ring's ratio for the shader.
                verts.Add(point - rightOffset - upOffset);
                verts.Add(point - rightOffset - upOffset);
                verts.Add(point - rightOffset + upOffset);
                verts.Add(point - rightOffset + upOffset);
                verts.Add(point + rightOffset + upOffset);
                verts.Add(point + rightOffset + upOffset);
                verts.Add(point + rightOffset - upOffset);
                verts.Add(point + rightOffset - upOffset);

                //progress ratio
                uvs.Add(new Vector2(s * 0.6f, ratio));
                uvs.Add(new Vector2(s * 0.6f, ratio));
                uvs.Add(new Vector2(s * 0.6f, ratio));
                uvs.Add(new Vector2(s * 0.6f, ratio));
                uvs.Add(new Vector2(s * 0.6f, ratio));
                uvs.Add(new Vector2(s * 0.6f, ratio));
                uvs.Add(new Vector2(s * 0.6f, ratio));
                uvs.Add(new Vector2(s * 0.6f, ratio));

                //make tris
                for (int subDiv = 0; subDiv < 8; subDiv++)
                {
                    // The 8 ring edges wrap around, so edge 7 joins back to the ring's first
                    // vertex. Each edge forms two triangles with the ring 8 vertices further on.
                    int thisIndex = subDiv + baseVertIndex;
                    int nextIndex = subDiv + baseVertIndex + 1;
                    if (subDiv == 7)
                        nextIndex = baseVertIndex;

                    // On the last ring, baseVertIndex + 8 is the single end-cap vertex added after
                    // this loop, so the edges fan into a closed tip.
                    if (l == NLengthSubdivs - 1)//endcap
                    {
                        tris.Add(thisIndex);
                        tris.Add(nextIndex);
                        tris.Add(baseVertIndex + 8);
                    }
                    else
                    {
                        tris.Add(thisIndex);
                        tris.Add(nextIndex);
                        tris.Add(thisIndex + 8);

                        tris.Add(nextIndex);
                        tris.Add(nextIndex + 8);
                        tris.Add(thisIndex + 8);
                    }
                }
            }

            //add the end cap verts
            verts.Add(strapOrigin + Vector3.back * StrapLength);
            uvs.Add(new Vector2(s * 0.5f, 1f));
        }




        m.vertices = verts.ToArray();
        m.triangles = tris.ToArray();
        m.uv = uvs.ToArray();

        Color[] col = new Color[verts.Count];

        for (int i = 0; i < col.Length; i++)
        {
            col[i] = VertColor;
        }
        m.colors = col;

        // Bounds and normals are recalculated after the vertices change, so culling and lighting
        // match the new geometry.
        m.RecalculateBounds();
        m.RecalculateNormals();




    }

	// Use this for initialization
	void Awake () {

        // Builds the shared mesh only if no instance has made it yet. mFilter and mRenderer are
        // serialized from BuildStraps and must already exist here. The renderer stays hidden until
        // Activate.
        if (m == null)
            GenerateMesh();

        mFilter.sharedMesh = m;

        extensionAmtId = Shader.PropertyToID("_StrapExtension");
        convergenceAmtId = Shader.PropertyToID("_EndConvergence");
        flareAmtId = Shader.PropertyToID("_FlareAmt");

        block = new MaterialPropertyBlock();
        mRenderer.enabled = false;
    }
	
	public void Activate () {
        mRenderer.enabled = true;
        isActive = true;
        // The starting camera distance is the reference; ExtendProgress reaches 1 as the camera
        // closes to zero distance.
        extendStartDistance = Vector3.Distance(transform.position, Camera.main.transform.position);
        StrapsUpdate();
	}

    public void Deactivate()
    {
        isActive = false;
        removing = true;
        removingProgress = 0f;
        
        StrapsUpdate();
    }

    public void StartGrab()
    {
        grabStartDistance = Vector3.Distance(transform.position, Camera.main.transform.position);
    }

    void Update()
    {
        StrapsUpdate();
    }

    void StrapsUpdate()
    {
        if (isActive)
        {
            float cameraDist = Vector3.Distance(transform.position, Camera.main.transform.position);
            // With a start distance of 10 and a current distance of 4, ExtendProgress is 0.6.
            // Until StartGrab sets a distance, grabStartDistance is 0, the division gives
            // infinity, and GrabProgress stays 0.
            ExtendProgress = 1f - Mathf.Clamp01((cameraDist / extendStartDistance));
            GrabProgress = 1f - Mathf.Clamp01(cameraDist / grabStartDistance);
        }else if (removing)
        {
            // Removal lasts about a third of a second; once progress passes 1, the renderer is
            // hidden and updates stop.
            removingProgress += Time.deltaTime * 3;
            if (removingProgress > 1)
            {
                removing = false;
                mRenderer.enabled = false;
            }

            ExtendProgress = 1f - Mathf.Clamp01(removingProgress);
            // Removal runs ExtendProgress from 1 down to 0 while GrabProgress rises to 0.5; at
            // removingProgress 0.4 they are 0.6 and 0.2.
            GrabProgress = 0.5f - ExtendProgress * 0.5f;
        }
        else
        {
            return;
        }


        block.SetFloat(extensionAmtId, ExtensionAnimCurve.Evaluate(ExtendProgress));
        block.SetFloat(flareAmtId, FlareAnimCurve.Evaluate(ExtendProgress));

        block.SetFloat(convergenceAmtId, ConvergenceAnimCurve.Evaluate(GrabProgress));

        // The property block sets the curve outputs on this renderer only, leaving the shared
        // material's values unchanged.
        mRenderer.SetPropertyBlock(block);
    }
}
