/*
 * Drives a blocky shader effect on an object's child renderers from how far the object has been
 * moved from where it started. Start caches the start position, the renderers and the shader
 * property IDs, then applies an initial state. Update recomputes the squared distance only while
 * the object is grabbed or its rigidbody is still moving. updateBlock turns that distance into
 * block scale and fill values and writes them through one shared property block to every renderer.
 * While the object rests ungrabbed, the last values stay applied.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArchiveBlockyEffect : MonoBehaviour {

    public Material blockyMat;
    private int blockScalePropID;
    private int fillPropID;
    private float animationSeconds = 1;
    private Renderer[] oRenderer;
    private MaterialPropertyBlock block;
    [Header("Distance Quality")]
    public float maxBlockyMultiplier;
    public float maxDistance;
    /// <summary>
    /// Squared distance from startPos; maxDistance is compared against this value, so it is in
    /// squared units too.
    /// </summary>
    private float currentDistance;
    private Vector3 startPos;
    public float startBlock = 0.1f;
    private ObjectBase myObject;
    private Rigidbody rb;
    private bool affectFillIn;
    private float newFill;
    private float blockScale;
    private float endBlockAmbient = 8;
    private float endBlockCompleteStart = 2;
    public float pastDistanceFillMultiplier = 0.1f;


    // Use this for initialization
    void Start () {
        startPos = transform.position;
        block = new MaterialPropertyBlock();
        oRenderer = GetComponentsInChildren<Renderer>();
        if(blockyMat == null)
        {
            blockyMat = oRenderer[0].sharedMaterial;
        }
        myObject = GetComponent<ObjectBase>();
        rb = GetComponent<Rigidbody>();
        // The IDs must be set before updateBlock writes to the property block.
        updateMaterialPropIDs();
        blockScale = startBlock;
        updateBlock(true);
    }
	
	// Update is called once per frame
	void Update () {
        if (myObject.isGrabbed)
        {
            currentDistance = Vector3.SqrMagnitude(transform.position - startPos);
            if (currentDistance > maxDistance)
            {
                affectFillIn = true;
            }
            else
            {
                affectFillIn = false;
            }
            updateBlock();
        }
        else
        {
            // After a drop or throw, the effect keeps updating until the squared speed falls to
            // 0.1 or below.
            if (rb.velocity.sqrMagnitude > 0.1f)
            {
                currentDistance = Vector3.SqrMagnitude(transform.position - startPos);
                if(currentDistance > maxDistance)
                {
                    affectFillIn = true;
                }
                else
                {
                    affectFillIn = false;
                }
                updateBlock();
            }
        }
	}

    void updateBlock(bool firstUpdate = false)
    {
        if (!firstUpdate)
        {
            if (affectFillIn)
            {
                // Past the limit, fill falls linearly with the overshoot and clamps at 0; e.g.
                // maxDistance 4, currentDistance 9 and multiplier 0.1 give 1 - 0.5 = 0.5.
                newFill = 1 - (pastDistanceFillMultiplier * (currentDistance - maxDistance));
                if(newFill < 0)
                {
                    newFill = 0;
                }
                block.SetFloat(blockScalePropID, blockScale * maxBlockyMultiplier);
            }
            else
            { 
                newFill = 1;
                if(currentDistance > 0)
                {
                    // Within the limit, blockiness grows with distance: maxDistance 4,
                    // currentDistance 2 and maxBlockyMultiplier 3 give Lerp(1, 3, 0.5) = 2 times
                    // blockScale.
                    block.SetFloat(blockScalePropID, blockScale * Mathf.Lerp(1, maxBlockyMultiplier, currentDistance / maxDistance));
                }
                else
                {
                    block.SetFloat(blockScalePropID, blockScale);
                }
            }
            block.SetFloat(fillPropID, newFill);
        }
        else
        {
            newFill = 1;
            block.SetFloat(fillPropID, newFill);
            block.SetFloat(blockScalePropID, blockScale);
        }


        // The same block goes to each renderer, so all children share one look.
        for (int j = 0; j < oRenderer.Length; j++)
        {
            oRenderer[j].SetPropertyBlock(block);

        }
    }

    void updateMaterialPropIDs()
    {
        blockScalePropID = Shader.PropertyToID("_BlockScale");
        fillPropID = Shader.PropertyToID("_SuckUp");
    }
}
