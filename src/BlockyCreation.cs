/*
 * Animates a renderer's _BlockScale shader value from startBlock toward endBlock over
 * animationSeconds through a MaterialPropertyBlock, then switches the renderer to normalMat and
 * removes this component. Enabling the object starts the animation, and Update advances the
 * progress. Update recomputes the value at most every 0.05 seconds, adding random jitter that
 * grows with elapsed time.
 */
using UnityEngine;

public class BlockyCreation : MonoBehaviour {
	public Material blockyMat;
	public Material normalMat;

	public float animationSeconds = 1f;
	public float startBlock = 0.1f, endBlock = 10f;
	public bool randomizeDuration = false;
	public float lengthRandomMin = 0.5f;
	public float lengthRandomMax = 1.5f;

	float blockScale;
	
	private int blockScalePropID;
	Renderer oRenderer;

	float animationProgress;
	bool animating;
	float animationProgressLerp;
	float randomBlock;

	MaterialPropertyBlock block;

	float updateThreshold = 0.05f;
	/// <summary>
	/// Starts far above the threshold so the first animating frame pushes a value at once instead
	/// of waiting 0.05 seconds.
	/// </summary>
	float updateTimer = 999;
	// Use this for initialization
	void Start () {
		block = new MaterialPropertyBlock();
		oRenderer = GetComponentInChildren<Renderer>();
		// Either material falls back to the renderer's current shared material when unassigned, so
		// with neither set the swap leaves the material unchanged.
		if(normalMat == null)
			normalMat = oRenderer.sharedMaterial;
		if(blockyMat == null)
			blockyMat = oRenderer.sharedMaterial;
		oRenderer.sharedMaterial = blockyMat;
		updateMaterialPropIDs();
	}

	void Awake()
	{
		// Awake runs before OnEnable, so a randomized duration is in place before the animation
		// starts.
		if(randomizeDuration)
			animationSeconds = Random.Range(lengthRandomMin, lengthRandomMax);
	}
	void OnEnable () {
		AnimateIn();
	}

	public void AnimateIn(float seconds)
	{
		// Durations of 0.001 seconds or less are ignored and the current animationSeconds is kept.
		if(seconds > 0.001f)
			animationSeconds = seconds;
		AnimateIn();
	}

	public void AnimateIn()
	{
		animating = true;
	}

	void Update()
	{
		if(animating)
		{
			updateTimer += Time.deltaTime;
			animationProgress += Time.deltaTime;
			if(animationProgress > animationSeconds)
			{
				blockScale = endBlock;
				animating = false;
				oRenderer.sharedMaterial = normalMat;
				block.Clear();
				oRenderer.SetPropertyBlock(block);
				// Only this component is destroyed; the renderer stays, and the check below is
				// skipped because animating is now false.
				Destroy(this);
			}

			if(animating && updateTimer > updateThreshold)
			{
				// For example, 0.5 seconds into a 1 second animation the progress ratio is 0.5 and
				// its square is 0.25. Jitter of up to ±0.15 then makes the value passed to LinMap
				// fall between 0.1 and 0.4.
				animationProgressLerp = animationProgress / animationSeconds;
				randomBlock = Random.Range(-0.3f * animationProgress, 0.3f * animationProgress);
				blockScale = MathHelpers.LinMap(0f,1f, startBlock, endBlock, (animationProgressLerp*animationProgressLerp) + randomBlock);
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
		blockScalePropID = Shader.PropertyToID("_BlockScale");
	}

}
