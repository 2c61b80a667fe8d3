/*
 * Drives a renderer through a timed shader effect. It writes a float named _BlockScale into a
 * MaterialPropertyBlock while a blocky material is assigned, then restores the normal material.
 * Callers pick one of four modes through the Animate or Reanimate methods, which only set a flag
 * and optionally a duration. Update advances whichever flags are set and throttles property writes
 * to about every 0.05 seconds. Start must run before any Reanimate call, since it finds the
 * renderer and fills in missing materials.
 */
using UnityEngine;

public class ElizaBlockyCreation : MonoBehaviour {

	public bool randomizeDuration;
	public float animationSeconds = 1f;

	public float startBlock = 0.1f;
	public float endBlock = 10f;
	/// <summary>
	/// Target scale for the partial mode, which stops short of endBlock and keeps the blocky
	/// material on.
	/// </summary>
	float endBlockAmbient = 8f;
	/// <summary>
	/// Starting scale for the complete mode, used in place of startBlock.
	/// </summary>
	float endBlockCompleteStart = 2f;
	
	public Material blockyMat;
	public Material normalMat;

	public float lengthRandomMin = 0.5f;
	public float lengthRandomMax = 1.5f;
	
	public bool animateOnEnable = true;
	public bool destroyOnComplete = true;
	
	int blockScalePropID;
	Renderer oRenderer;
	MaterialPropertyBlock block;

	float blockScale;
	float animationProgress;
	float updateThreshold = 0.05f;
    /// <summary>
    /// Starts high so the first Update of any mode passes the threshold and writes a value at once;
    /// after that each write resets it to 0.
    /// </summary>
    float updateTimer = 999;

	bool animating;
	bool animatingOut;
	bool animatingPartial;
	bool animatingComplete;

	float animationProgressLerp;
	float randomBlock;
    
	// Use this for initialization
	void Start () {
		block = new MaterialPropertyBlock();
		// Searches this object and its children, and the first renderer found is the only one this
		// component drives.
		oRenderer = GetComponentInChildren<Renderer>();

        // A missing material defaults to the renderer's current shared material. With neither set,
        // the swaps change nothing, but the property block still drives _BlockScale.
        if (normalMat == null)
        {
            normalMat = oRenderer.sharedMaterial;
        }


        if (blockyMat == null)
		{
		    blockyMat = oRenderer.sharedMaterial;
		}

        // The blocky material is assigned here rather than in OnEnable. OnEnable only raises the
        // flag, and on the first enable it runs before Start, while oRenderer is still null.
        if (animateOnEnable)
        {
            oRenderer.sharedMaterial = blockyMat;
            updateMaterialPropIDs();
        }
        
	}

	/// <summary>
	/// Awake runs before OnEnable and Start, so a randomized duration is in place before the first
	/// animation begins; an explicit duration passed later still overrides it.
	/// </summary>
	void Awake()
	{
		if(randomizeDuration)
		{
		animationSeconds = Random.Range(lengthRandomMin, lengthRandomMax);
		}
	}
	
	void OnEnable()
	{
		if(animateOnEnable)
	    {
	        AnimateIn();
	    }
	}

    /// <summary>
    /// Each Reanimate variant reapplies the blocky material, refreshes the property ID and rewinds
    /// progress before raising its flag, and relies on Start having found oRenderer. Flags of other
    /// modes are not cleared.
    /// </summary>
    public void Reanimate(float seconds)
    {

        oRenderer.sharedMaterial = blockyMat;
        updateMaterialPropIDs();
        animationProgress = 0;
        AnimateIn(seconds);
    }

    public void ReanimatePartial(float seconds)
    {
        oRenderer.sharedMaterial = blockyMat;
        updateMaterialPropIDs();
        animationProgress = 0;
        AnimateInPartial(seconds);
    }

    public void ReanimateComplete(float seconds)
    {
        oRenderer.sharedMaterial = blockyMat;
        updateMaterialPropIDs();
        animationProgress = 0;
        AnimateInComplete(seconds);
    }

    public void ReanimateOut(float seconds)
    {
        oRenderer.sharedMaterial = blockyMat;
        updateMaterialPropIDs();
        animationProgress = 0;
        AnimateOut(seconds);
    }
	
	/// <summary>
	/// A duration of 0.001 seconds or less, including 0 and negative values, keeps the current
	/// animationSeconds, so Update never divides by such a value.
	/// </summary>
	public void AnimateIn(float seconds)
	{
		if(seconds > 0.001f)
		{
			animationSeconds = seconds;
		}
		AnimateIn();
	}

    public void AnimateInPartial(float seconds)
    {
        if (seconds > 0.001f)
        {
            animationSeconds = seconds;
        }
        AnimateInPartial();
    }

    public void AnimateInComplete(float seconds)
    {
        if (seconds > 0.001f)
        {
            animationSeconds = seconds;
        }
        AnimateInComplete();
    }

    public void AnimateOut(float seconds)
	{
		if(seconds > 0.001f)
		{
			animationSeconds = seconds;
		}
		AnimateOut();
	}

    /// <summary>
    /// Only raises a flag and does not reset progress. Called after an earlier run, it finishes on
    /// the next Update unless a Reanimate method has rewound animationProgress.
    /// </summary>
    public void AnimateIn()
    {
        animating = true;
    }

    public void AnimateInPartial()
    {
        animatingPartial = true;
    }

    public void AnimateInComplete()
    {
        animatingComplete = true;
    }

    public void AnimateOut()
    {
        animatingOut = true;
    }
	
	// Update is called once per frame
	void Update () {
		// All four modes follow the same pattern and are checked independently, so more than one
		// can advance in the same frame.
		if(animating)
		{
		    updateTimer += Time.deltaTime;
		    animationProgress += Time.deltaTime;
			// On completion the final scale is stored and the normal material returns. The cleared
			// property block then removes the _BlockScale override from the renderer.
			if(animationProgress > animationSeconds)
			{
				blockScale = endBlock;
				animating = false;
				oRenderer.sharedMaterial = normalMat;
				block.Clear();
				oRenderer.SetPropertyBlock(block);
				if(destroyOnComplete)
				{
					// Destroys only this component, not the GameObject, so the effect cannot be
					// replayed on that object afterward.
					Destroy(this);
				}
                
			}

		    // The animating check skips the write on the finishing frame, so the just-cleared
		    // property block is not filled again.
		    if (animating && updateTimer > updateThreshold)
		    {
                animationProgressLerp = animationProgress / animationSeconds;
                randomBlock = Random.Range(-0.3f * animationProgress, 0.3f * animationProgress);
                // Progress is squared for an ease-in, plus jitter that grows with elapsed seconds.
                // With animationSeconds 2 and progress 1, the input is 0.25 plus a value between
                // -0.3 and 0.3.
                blockScale = MathHelpers.LinMap(0f, 1f, startBlock, endBlock, animationProgressLerp * animationProgressLerp + randomBlock);
		        updateTimer = 0;
		        updateThreshold = 0.05f;
		        updateBlock();
		    }
        }
		
		if(animatingOut)
		{
            updateTimer += Time.deltaTime;
            animationProgress += Time.deltaTime;
			if(animationProgress > animationSeconds)
			{
				blockScale = startBlock;
				animatingOut = false;
				oRenderer.sharedMaterial = normalMat;
				block.Clear();
				oRenderer.SetPropertyBlock(block);
				if(destroyOnComplete)
				{
					Destroy(this);
				}
                
			}
            if (animatingOut && updateTimer > updateThreshold)
            {
                animationProgressLerp = animationProgress / animationSeconds;
                randomBlock = Random.Range(-0.3f * animationProgress, 0.3f * animationProgress);
                // Same curve with the output range reversed, so the scale moves from endBlock down
                // toward startBlock.
                blockScale = MathHelpers.LinMap(0f, 1f, endBlock, startBlock, animationProgressLerp * animationProgressLerp + randomBlock);
                updateTimer = 0;
                updateThreshold = 0.05f;
                updateBlock();
            }
        }

        // Partial mode ends on endBlockAmbient without restoring normalMat or destroying the
        // component.
        if (animatingPartial)
        {
            updateTimer += Time.deltaTime;
            animationProgress += Time.deltaTime;
            if (animationProgress > animationSeconds)
            {
                blockScale = endBlockAmbient;
                animatingPartial = false;
            }
            if (updateTimer > updateThreshold)
            {
                animationProgressLerp = animationProgress / animationSeconds;
                randomBlock = Random.Range(-0.3f * animationProgress, 0.3f * animationProgress);
                blockScale = MathHelpers.LinMap(0f, 1f, startBlock, endBlockAmbient, animationProgressLerp * animationProgressLerp + randomBlock);
                updateTimer = 0;
                updateThreshold = 0.05f;
                updateBlock();
            }
        }

        if (animatingComplete)
        {
            updateTimer += Time.deltaTime;
            animationProgress += Time.deltaTime;
            if (animationProgress > animationSeconds)
            {
                blockScale = endBlock;
                animatingComplete = false;
                oRenderer.sharedMaterial = normalMat;
                block.Clear();
                oRenderer.SetPropertyBlock(block);
                if (destroyOnComplete)
                {
                    Destroy(this);
                }

            }
            if (animatingComplete && updateTimer > updateThreshold)
            {
                animationProgressLerp = animationProgress / animationSeconds;
                randomBlock = Random.Range(-0.3f * animationProgress, 0.3f * animationProgress);
                // Runs from endBlockCompleteStart (2 by default) up to endBlock.
                blockScale = MathHelpers.LinMap(0f, 1f, endBlockCompleteStart, endBlock, animationProgressLerp * animationProgressLerp + randomBlock);
                updateTimer = 0;
                updateThreshold = 0.05f;
                updateBlock();
            }
        }
    }

	void updateBlock()
	{
		block.SetFloat(blockScalePropID, blockScale);
		oRenderer.SetPropertyBlock(block);
	}

	void updateMaterialPropIDs()
	{
		// Looks up the integer ID of the shader's _BlockScale property, which updateBlock passes
		// to SetFloat.
		blockScalePropID = Shader.PropertyToID("_BlockScale");
	}
}
