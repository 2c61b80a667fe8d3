using UnityEngine;

public class ObjectWater : ObjectBase {
	// Count the length of a pour.
	private float waterCount;
	private float waterTime = 1.25f;

	/// <summary>
	/// Time accumulates across calls and never resets, so separate short pours add up to the 1.25 s
	/// threshold. Plants are excluded and never satisfy themselves here.
	/// </summary>
	public virtual void WaterObject() {
		waterCount += Time.deltaTime;
		if(waterCount > waterTime && !isSatisfied) {
			if(this is ObjectPlant == false) Satisfaction();
		}
	}
}
