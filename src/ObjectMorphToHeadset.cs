/*
 * Runs a timed transformation in which a source object shrinks away while a headset mesh grows in
 * its place, with both materials warped through a shader distortion vector, and then activates the
 * headset. Awake caches the components and each renderer's instanced material. Start hides the
 * headset, records the start scales and the shaker amounts, and zeroes the distortion. Either
 * MorphIntoHeadset method queues morphSequence on GlobalCoroutineContainer. The sequence runs a
 * crossfade, then a settle, then an eye flicker, and only then sets isActivated, optionally
 * forcing the headset onto the face.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Headset))]
[RequireComponent(typeof(ObjectBase))]
[RequireComponent(typeof(TransformShaker))]
public class ObjectMorphToHeadset : MonoBehaviour
{
	[SerializeField]
	GameObject fromObjectMesh;
	[SerializeField]
	Renderer headsetMeshObj;
	[SerializeField]
	Renderer headsetEyeRenderer;
	[SerializeField]
	Material headsetEyeLitUpMat;
	[SerializeField]
	Material headsetEyeDarkMat;

	Renderer[]			fromObjRenderers;
	/// <summary>
	/// Filled from Renderer.material in Awake, which gives each renderer its own material instance,
	/// so the distortion writes below change only this object's copies.
	/// </summary>
	Material[]			fromObjMaterials;		
	TransformShaker 	mTransformShaker;
	Material 			headsetMat;
	int 				distortionPropertyID;

	[HideInInspector]
	public Headset		mHeadsetBehavior;
	[HideInInspector]
	public ObjectBase	mObjectBase;

	Vector3				fromObjMeshStartScale;	
	Vector3				headsetMeshStartScale;
	float 				baseRotationShakerAmount;
	float 				basePositionShakerAmount;

	[SerializeField]
	float 				morphCrossfadeDuration = 1f;
	[SerializeField]
	float 				morphSettleDuration = 0.5f;
	[SerializeField]
	Vector3				maxFlubberIntensity = new Vector3(0.08f, -0.3f, 0.04f);
	[SerializeField]
	float				eyeFlickerPhaseTime = 0.03f;
	[SerializeField]
	int 				eyeFlickerCount = 20;

	float 				morphTimer;
	float 				morphT;

	void Awake() 
	{
		mTransformShaker = GetComponent<TransformShaker>();
		mObjectBase = GetComponent<ObjectBase>();
		mHeadsetBehavior = GetComponent<Headset>();
		// fromObjectMesh must be assigned in the inspector, or Awake fails here.
		fromObjRenderers = fromObjectMesh.GetComponentsInChildren<Renderer>();
		fromObjMaterials = new Material[fromObjRenderers.Length];

		for (int i = 0; i < fromObjRenderers.Length; i++)
		{
			fromObjMaterials[i] = fromObjRenderers[i].material;
		}

		headsetMat = headsetMeshObj.material;
	}

	// Use this for initialization
	void Start () {
		headsetMeshObj.gameObject.SetActive(false);
		mHeadsetBehavior.isActivated = false;

		mTransformShaker.enabled = false;

		// Start scales are recorded before any morph so the crossfade can lerp between zero and
		// these values.
		headsetMeshStartScale = headsetMeshObj.transform.localScale;
		fromObjMeshStartScale = fromObjectMesh.transform.localScale;
		distortionPropertyID = Shader.PropertyToID("_Distortion");
		// Base shaker amounts are captured once so the sequence can ramp them from zero up to base
		// and back down again.
		baseRotationShakerAmount = mTransformShaker.rotation.amount;
		basePositionShakerAmount = mTransformShaker.position.amount;

		foreach(Material mat in fromObjMaterials)
		{
			mat.SetVector(distortionPropertyID, Vector3.zero);
		}

		headsetMat.SetVector(distortionPropertyID, Vector3.zero);
	}

	/// <summary>
	/// Returns the SafeCoroutine handle so a caller can track the sequence; MorphIntoHeadset2
	/// starts the same sequence and discards the handle.
	/// </summary>
	public Edelweiss.Coroutine.SafeCoroutine MorphIntoHeadset(bool immediatelyForceOn = true)
	{
		return GlobalCoroutineContainer.AddThread(morphSequence(immediatelyForceOn), this);
	}

	public void MorphIntoHeadset2(bool immediatelyForceOn = true)
	{
		GlobalCoroutineContainer.AddThread(morphSequence(immediatelyForceOn), this);
	}

	IEnumerator morphSequence(bool immediatelyForceOn)
	{
		headsetMeshObj.gameObject.SetActive(true);
		mTransformShaker.SetInitialValues();

		// morphTimer is zeroed before this loop, so every call runs the full crossfade before the
		// settle.
		morphTimer = 0f;
		while (morphTimer < morphCrossfadeDuration)
		{
			morphTimer += Time.deltaTime;
			morphT = Mathf.Clamp01(morphTimer / morphCrossfadeDuration);
			Vector3 flubberValue = Vector3.Lerp(Vector3.zero, maxFlubberIntensity, morphT);
			headsetMat.SetVector(distortionPropertyID, flubberValue);

			for (int i = 0; i < fromObjMaterials.Length; i++)
			{
				fromObjMaterials[i].SetVector(distortionPropertyID, flubberValue);
			}

			// Vector3.Lerp clamps t, so the headset reaches full size at morphT 0.5. The source
			// uses morphT*2-1, which clamps to 0 until then, so it keeps its start scale and then
			// shrinks to zero by morphT 1; at morphT 0.75 the headset is full size and the source
			// is at half scale.
			headsetMeshObj.transform.localScale = Vector3.Lerp(Vector3.zero, headsetMeshStartScale, morphT * 2f);
			fromObjectMesh.transform.localScale = Vector3.Lerp(fromObjMeshStartScale, Vector3.zero, morphT * 2f - 1f);
			mTransformShaker.position.amount = basePositionShakerAmount * morphT;
			mTransformShaker.rotation.amount = baseRotationShakerAmount * morphT;

			yield return null;
		}

		// The timer is reused for the settle phase.
		morphTimer = 0f;

		// The source is at zero scale by now and is hidden; from here on, distortion is written
		// only to the headset material.
		fromObjectMesh.SetActive(false);

		// During the settle, the shake and the distortion ramp from their peaks back to zero over
		// morphSettleDuration.
		while (morphTimer <= morphSettleDuration)
		{
			morphTimer += Time.deltaTime;
			float settleT = Mathf.Clamp01(morphTimer / morphSettleDuration);
			mTransformShaker.position.amount = basePositionShakerAmount * (1f - settleT);
			mTransformShaker.rotation.amount = baseRotationShakerAmount * (1f - settleT);
			Vector3 flubberValue = Vector3.Lerp(maxFlubberIntensity, Vector3.zero, settleT);
			headsetMat.SetVector(distortionPropertyID, flubberValue);
			yield return null;
		}

		headsetEyeRenderer.gameObject.SetActive(true);

		// Even indices show the lit material and odd ones the dark one, each for
		// eyeFlickerPhaseTime; with 20 phases at 0.03 s this takes about 0.6 s.
		for (int i = 0; i < eyeFlickerCount; i++)
		{
			if (i%2==0)
			{
				headsetEyeRenderer.material = headsetEyeLitUpMat;
			}
			else
			{
				headsetEyeRenderer.material = headsetEyeDarkMat;
			}
			yield return new WaitForSeconds(eyeFlickerPhaseTime);
		}
		
		// With an even flicker count the last phase is dark, so the lit material is set explicitly
		// before activation.
		headsetEyeRenderer.material = headsetEyeLitUpMat;
		mHeadsetBehavior.isActivated = true;
		if (immediatelyForceOn)
		{
			ForceHeadsetOntoFace();
		}
	}
	
	/// <summary>
	/// Shows the source again, hides the headset and clears isActivated; it does not touch scales,
	/// distortion or any running sequence.
	/// </summary>
	public void Reset()
	{
		fromObjectMesh.SetActive(true);
		headsetMeshObj.gameObject.SetActive(false);
		mHeadsetBehavior.isActivated = false;
	}

	public void ForceHeadsetOntoFace() 
	{	
		// Passes fixed arguments to Manipulator.instance.AnimateGrabToLength.
		Manipulator.instance.AnimateGrabToLength(0.25f, 0.9f, false);
	}
}
