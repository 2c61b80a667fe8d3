/*
 * Feeds a fill level into the heart's shader through a MaterialPropertyBlock applied to its
 * renderer. Start looks up the property IDs and sets fixed vacuum values and the seed once. Update
 * writes the current fill each frame.
 */
using UnityEngine;

public class HernandezHeart : MonoBehaviour
{

	static int suckPropID;
	static int seedPropID = 0;
	static int vacPowerPropID;
	static int vacRangePropID;
	static int vacPosPropID;
	static int glimmerTransPropID;

	MaterialPropertyBlock block;

	public Renderer oRenderer { get; private set; }

	float fillPercentage = 1;
	float seed = 1;

	public void SetFill(float newFill)
	{
		fillPercentage = newFill;
	}
	
	
	// Use this for initialization
	void Start ()
	{

		oRenderer = GetComponent<Renderer>();
		block = new MaterialPropertyBlock();


		seedPropID = Shader.PropertyToID("_Seed");
		suckPropID = Shader.PropertyToID("_SuckUp");
		vacPowerPropID = Shader.PropertyToID("_VacuumPower");
		vacPosPropID   = Shader.PropertyToID("_VacuumPosition");
		vacRangePropID = Shader.PropertyToID("_VacuumRange");
		glimmerTransPropID = Shader.PropertyToID("_Alpha");

		// The vacuum position is fixed 50 units up with power and range of 1, and only the suck
		// and alpha values change afterwards.
		block.SetVector(vacPosPropID, Vector3.up*50);
		block.SetFloat(vacPowerPropID, 1f);
		block.SetFloat(vacRangePropID, 1f);
		block.SetFloat(seedPropID, seed);
		

	}
	
	// Update is called once per frame
	void Update ()
	{

		block.SetFloat(suckPropID, fillPercentage);
		// Alpha tracks fill slightly ahead of it: a fill of 0.5 gives 0.55, and a full heart gives
		// 1.1.
		block.SetFloat(glimmerTransPropID, 1.1f * fillPercentage);
		oRenderer.SetPropertyBlock(block);
		
	}
}
