/*
 * Plays a chain of dolls eaten one at a time. Only the first doll is active and consumable, and
 * the next one grows in as the first's vacuum progress rises. When the first is destroyed a chime
 * plays, and once the click is released the list shifts so the next doll becomes consumable. Start
 * needs at least two dolls, with a VVRConsumable on the first.
 */
using UnityEngine;
using System.Collections.Generic;

public class NestingDoll : MonoBehaviour {

	public List<GameObject> dollList = new List<GameObject>( 0 );

	public GvrAudioSource eatChime;

	VVRConsumable consumableDoll;

	float currentLerp;
	float appearScalar;

	Vector3 startScale = Vector3.one;

	bool hasPlayedEatChime = false;

	// Use this for initialization
	void Start() {
		checkDone();
		for( int i = 0; i < dollList.Count; i++ ) {
			dollList[i].SetActive( false ) ;
			consumableDoll = dollList[i].GetComponent<VVRConsumable>();
			if( consumableDoll != null ) {
				consumableDoll.unconsumable = true;
				consumableDoll.destroyOnConsume = true;
			}
		}

		dollList[0].SetActive( true );
		dollList[0].GetComponent<VVRConsumable>().unconsumable = false;

		startScale = dollList[1].transform.localScale;
	}
	
	// Update is called once per frame
	void Update() {
		checkNull();
		checkTransfer();
		checkNull();
		checkDone();
	}

	void checkTransfer() {
		if( dollList.Count > 0 && dollList[0] != null ) {
			consumableDoll = dollList[0].GetComponent<VVRConsumable>();
		}
		if( consumableDoll != null ) {
			currentLerp = consumableDoll.currentVacuumLerp;
		}

		// The next doll's scale is (1 - progress) * 6 + 0.5, clamped to 1. It stays full size
		// until progress passes about 0.917, then drops to half at 1; progress 0.95 gives 0.8.
		appearScalar = Mathf.Clamp01( ( 1.0f - currentLerp ) * 6.0f + .5f );
		if( currentLerp < 0.99 && dollList.Count > 1 ) {
			
			dollList[1].transform.localScale = startScale * appearScalar;
			dollList[1].SetActive( true ); 
		}
	}

	void checkNull() {
		if( dollList.Count > 0 && dollList[0] == null ) {
			if( !hasPlayedEatChime ) {
				// Pitch climbs by a tenth per doll and is reset to 0.6 when two dolls remain.
				eatChime.pitch *= 1.1f;
				if( dollList.Count == 2 ) {
					eatChime.pitch = 0.6f;
				}
				eatChime.PlayOneShot( eatChime.clip );
				hasPlayedEatChime = true;
			}
			// While the button is held the removal waits, and hasPlayedEatChime stops the chime
			// repeating each frame.
			if( !GvrController.ClickButton ) {
				if( dollList.Count > 1 ) {
					consumableDoll = dollList[1].GetComponent<VVRConsumable>();
					if( consumableDoll != null ) {
						consumableDoll.unconsumable = false;
					}

					dollList[1].transform.localScale = startScale;
				}
				dollList.RemoveAt( 0 );
				if( dollList.Count > 1 ) {
					startScale = dollList[1].transform.localScale;
				}

				hasPlayedEatChime = false;
			}
		}

	}

	void checkDone() {
		if( dollList.Count == 0 ) {
			return;
		}
		if( dollList.Count == 1 ) {
			// The last doll is moved under this object's parent.
			dollList[ 0 ].transform.parent = transform.parent;
		}
	}
}
