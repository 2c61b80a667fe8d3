/*
 * Holds per-area sky gradient colours, lighting colours, fog distances and a list of point lights
 * as inspector data. MatchSettings copies values across from a GVR.Gfx.EnvironmentProperties, and
 * FoolProofLightList prunes null entries from the light list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElizaEnvironmentProperties : MonoBehaviour {

	public Color nearHorizonColor;
	public Color farHorizonColor;
	public Color nearApexColor;
	public Color farApexColor;
	[Header("Lighting Properties")]
	public Color sceneLightColor;
	public Color sceneShadowColor;
	[Header("Environment Fog:")]
	public float fullOpacityDistanceMax = 50f;
	public float horizonColorPivotDistanceMax = 5f;
	public float horizonColorBlendLengthMax = 5f;
	public float apexFullOpacityDistanceMax = 250;
	public float apexColorPivotDistanceMax = 250;
	public float apexColorBlendLengthMax = 400;

	public List<VVR_Point> pointLights = new List<VVR_Point>();

	/// <summary>
	/// Source fields map onto the Max-suffixed fields here, and pointLights is left unchanged.
	/// </summary>
	public void MatchSettings(GVR.Gfx.EnvironmentProperties matchProperties)
	{
		fullOpacityDistanceMax = matchProperties.fullOpacityDistance;
		nearHorizonColor = matchProperties.nearHorizonColor;
		farHorizonColor = matchProperties.farHorizonColor;
		horizonColorPivotDistanceMax = matchProperties.horizonColorPivotDistance;
		horizonColorBlendLengthMax = matchProperties.horizonColorBlendLength;
		nearApexColor = matchProperties.nearApexColor;
		farApexColor = matchProperties.farApexColor;
		apexFullOpacityDistanceMax = matchProperties.apexFullOpacityDistance;
		apexColorPivotDistanceMax = matchProperties.apexColorPivotDistance;
		apexColorBlendLengthMax = matchProperties.apexColorBlendLength;

		sceneLightColor = matchProperties.sceneLightColor;
		sceneShadowColor = matchProperties.sceneShadowColor;
	}

	public void FoolProofLightList()
	{
		for(int i = 0; i < pointLights.Count; i++)
		{
			if (pointLights[i] == null)
			{
				pointLights.RemoveAt(i);
				// Stepping back keeps the index on the entry that shifted into the removed slot,
				// so consecutive null entries are all removed.
				i--;
			}
		}

	}

}
