using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Variant with no click gate: every doll is consumable from the start and each one advances at
/// once.
/// </summary>
public class NestingDollFast : MonoBehaviour {

    public List<GameObject> dollList = new List<GameObject>(0);
    public GvrAudioSource eatChime;
    public AudioEvent successChime;

    VVRConsumable consumableDoll;

    float currentLerp;
    float appearScalar;
    Vector3 startScale = Vector3.one;
    bool hasPlayedEatChime = false;

    void Start() {
        checkDone();
        for (int i = 0; i < dollList.Count; i++) {
            dollList[i].SetActive(false);
            consumableDoll = dollList[i].GetComponent<VVRConsumable>();
            if (consumableDoll != null) {
                // Dolls can be vacuumed as soon as they show.
                consumableDoll.unconsumable = false;
                consumableDoll.destroyOnConsume = true;
            }
        }
        dollList[0].SetActive(true);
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
        if (dollList.Count > 0 && dollList[0] != null) {
            consumableDoll = dollList[0].GetComponent<VVRConsumable>();
        }
        if (consumableDoll != null) {
            // Progress is the capped vacuum value over the total, so it runs from 0 to 1.
            currentLerp = consumableDoll.currentVacuumValueCapped / consumableDoll.totalVacuumValue;
        }

        // Next doll's scale is (1 - progress) * 3, clamped: full size until progress reaches two
        // thirds, then shrinking to nothing at 1.
        appearScalar = Mathf.Clamp01((1.0f - currentLerp) * 3.0f);
        if (currentLerp < 0.99 && dollList.Count > 1) {
            dollList[1].transform.localScale = startScale * appearScalar;
            dollList[1].SetActive(true);
        }
    }

    void checkNull() {
        if (dollList.Count > 0 && dollList[0] == null) {//the 'nest' is consumed
            //change chime pitch
            eatChime.pitch *= 1.05f;
            if (dollList.Count == 2) {
                eatChime.pitch = .6f;//.6f is what it was trimmed to, but you can set this to whatever else you want.
            }
            eatChime.PlayOneShot(eatChime.clip);//play chime
            checkDone();

            // Only prepares the next doll when a second doll remains.
            if (dollList.Count > 1) {
                consumableDoll = dollList[1].GetComponent<VVRConsumable>();
                if (consumableDoll != null) {
                    consumableDoll.unconsumable = false;
                }

                dollList[1].transform.localScale = startScale;
            }
            dollList.RemoveAt(0);
            if (dollList.Count>1) {//setting starting scale based on next doll's scale.
                startScale = dollList[1].transform.localScale;
            }else if(dollList.Count == 1 && successChime!=null){//play completion chime!
                // Plays once the final doll is all that is left.
                successChime.Play();
            }
        }

    }

    void checkDone() {//is for when you are down to the last doll.
        if (dollList.Count == 0) {
            return;
        }
        if (dollList.Count == 1) {
            dollList[0].transform.parent = transform.parent;
        }
    }
}
