/*
 * Steps through a linear tutorial in a single coroutine: title, employee number, choosing one of
 * several object buttons, satisfying that object, reaching a teleport trigger, then showing the
 * headset group. Each stage is an if on tutorialState that sets the next state when it finishes,
 * so stages run in the enum's order, starting from whatever state is set when the coroutine
 * begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class __OLDTutorial : MonoBehaviour {
    #region Variables
    public enum TutorialState {
        Introduction,
        EmployeeNumber,
        ObjectSelection,
        ObjectWatering,
        Teleporting,
        Headset
    }
    public TutorialState tutorialState = TutorialState.Introduction;
    TutorialState previousState;

    public TextMesh employeeNumber;
    public GameObject activitudeTextParent, employeeTextParent, objectParent, grabParent, teleportParent, headsetParent;

    public ObjectTrigger teleportTrigger;
    public ObjectButton[] objectSelections;

    public GameObject wateringCan, fishFood, plant, fish, shoe;

    /// <summary>
    /// Each wait object is created once and yielded by its stage; both pause for 2 seconds.
    /// </summary>
    WaitForSeconds titleWait = new WaitForSeconds(2);
    WaitForSeconds employeeNumberWait = new WaitForSeconds(2);

    bool objectSelectFlag;
    ObjectButton selectedObject;

    #endregion
    #region Update
    private void Start() {
        activitudeTextParent.SetActive(false);
        employeeTextParent.SetActive(false);
        objectParent.SetActive(false);
        grabParent.SetActive(false);
        teleportParent.SetActive(false);
        headsetParent.SetActive(false);
        // Every stage group starts hidden, and the coroutine is started 0.1 s later through Invoke
        // by method name.
        Invoke("BeginCoroutine", 0.1f);
    }

    void BeginCoroutine() {
        StartCoroutine(StartTutorial());
    }

    void Update() {
    }

    #endregion
    #region IEnumerators
    IEnumerator StartTutorial() {
        if (tutorialState == TutorialState.Introduction) {
            activitudeTextParent.SetActive(true);

            yield return titleWait;

            tutorialState = TutorialState.EmployeeNumber;
        }
        if (tutorialState == TutorialState.EmployeeNumber) {
            activitudeTextParent.SetActive(false);
            employeeTextParent.SetActive(true);

            yield return employeeNumberWait;

            tutorialState = TutorialState.ObjectSelection;
        }
        if (tutorialState == TutorialState.ObjectSelection) {
            employeeTextParent.SetActive(false);
            objectParent.SetActive(true);

            // Polls every frame; the first pressed button in array order wins and is disabled. The
            // others are halved in size, and their ObjectButton and ObjectWater components are
            // disabled.
            while (!objectSelectFlag) {
                for (int i = 0; i < objectSelections.Length; i++) {
                    if (objectSelections[i].hasBeenPressed) {
                        selectedObject = objectSelections[i];
                        selectedObject.enabled = false;
                        objectSelectFlag = true;
                        Debug.Log("Object " + selectedObject.name + " has been selected");
                        for (int j = 0; j < objectSelections.Length; j++) {
                            if (objectSelections[j] != selectedObject) {
                                objectSelections[j].transform.localScale *= 0.5f;
                                objectSelections[j].enabled = false;
                                objectSelections[j].GetComponent<ObjectWater>().enabled = false;
                            }
                        }
                        break;
                    }
                }
                yield return null;
            }

            tutorialState = TutorialState.ObjectWatering;
        }
        if (tutorialState == TutorialState.ObjectWatering) {
            grabParent.SetActive(true);
            wateringCan.SetActive(false);
            fishFood.SetActive(false);
            // Choosing the plant shows the fish food; any other choice shows the watering can.
            if (selectedObject.gameObject == plant) {
                fishFood.SetActive(true);
            }else {
                wateringCan.SetActive(true);
            }
            // This stage ends only when the chosen object's ObjectBase reports isSatisfied.
            while (!selectedObject.GetComponent<ObjectBase>().isSatisfied) {
                yield return null;
            }
            tutorialState = TutorialState.Teleporting;
        }
        if (tutorialState == TutorialState.Teleporting) {
            teleportParent.gameObject.SetActive(true);
            // This stage waits until something is inside teleportTrigger.
            while (!teleportTrigger.objectInside) {
                yield return null;
            }
            tutorialState = TutorialState.Headset;
        }
        if (tutorialState == TutorialState.Headset) {
            // The final stage only shows the headset group; the coroutine ends after one more
            // frame.
            headsetParent.SetActive(true);
        }

        yield return null;
    }

    #endregion
}
