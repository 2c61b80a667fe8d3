/*
 * Keeps a headset hidden behind a panel door until RevealHeadset is called. That call shows the
 * headset and starts a coroutine that slides the door along world forward over retractTime,
 * following an animation curve, and then deactivates the door.
 */
using UnityEngine;
using System.Collections;

public class HeadsetArchivesHeadsetPanel : MonoBehaviour
{

    [SerializeField] private Transform panelDoor;
    [SerializeField] private GameObject headset;
    [SerializeField] private AnimationCurve retractAnimation;

    [SerializeField] private float retractTime = 0.5f;
    [SerializeField] private float retractDistance = 0.025f;
    private Vector3 panelStartPosition;

    private void Awake()
    {
        // Captured once in Awake, so the retract always starts from where the door was when the
        // scene loaded.
        panelStartPosition = panelDoor.position;
        headset.SetActive(false);
    }

    public void RevealHeadset()
    {
        headset.SetActive(true);
        GlobalCoroutineContainer.AddThread(retractInAnimation(), this);
    }

    private IEnumerator retractInAnimation()
    {
        // Colliders are switched off first so the door takes no collisions while it moves.
        foreach(Collider c in panelDoor.GetComponentsInChildren<Collider>())
        {
            c.enabled = false;
        }

        float timer = 0;
        Vector3 retractedPosition = panelStartPosition + Vector3.forward * retractDistance;

        while (timer < retractTime)
        {
            timer += Time.deltaTime;
            float t = timer / retractTime;
            float animatedT = retractAnimation.Evaluate(t);

            panelDoor.position = (panelStartPosition * (1 - animatedT)) + (retractedPosition * (animatedT));
            yield return null;
        }

        // The loop exits on a frame where t has reached or passed 1, so the door is snapped to the
        // exact end pose.
        panelDoor.position = retractedPosition;
        panelDoor.gameObject.SetActive(false);
    }

}
