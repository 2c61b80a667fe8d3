/*
 * Moves a loop of links along two straights and two half-turns. Start measures the loop and spaces
 * the links evenly. FixedUpdate advances the shared distance rootPos and places each unbroken link
 * from it. ChangeSpeed runs one coroutine ramp at a time, and that ramp writes both speed and the
 * audio pitch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;

public class ConveyorLooper : SceneBehaviorManager {

    // Object references
    public Transform start;
    public Transform end;
    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve speedChangeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [CurveRange(0, 1, -1, 1)]
    public AnimationCurve endCapFix = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [Range(0, 5)]
    public float speed;

    private float height;
    private float length;
    private float curve;
    private float perimeter;

    public List<ConveyorLink> linkList;
    private float rootPos;
    private Edelweiss.Coroutine.SafeCoroutine speedChangeThread;
    private AudioLoop audioLoop;

    void Start()
    {
        if (linkList != null && start != null && end != null)
        {
            // Needs at least one link. With height 1 and length 10, curve is about 3.14 and
            // perimeter about 26.28.
            height = linkList[0].transform.GetChild(0).localPosition.y;
            length = Vector3.Distance(start.position, end.position);
            curve = height * Mathf.PI;
            perimeter = (length + curve) * 2;

            for (int i = 0; i < linkList.Count; i++)
            {
                // With 4 links the offsets are 0, 0.25, 0.5 and 0.75 of the perimeter.
                linkList[i].percent = (float)i / (float)linkList.Count;
            }
        }

        audioLoop = GetComponent<AudioLoop>();
    }

    void FixedUpdate()
    {
        rootPos += speed * Time.deltaTime;
        // A single subtraction keeps rootPos in range as long as one step moves less than a whole
        // perimeter.
        if (rootPos >= perimeter)
        {
            rootPos -= perimeter;
        }

        for (int i = 0; i < linkList.Count; i++)
        {
            if (linkList[i] != null && !linkList[i].broken)
            {
                Place(linkList[i]);
            }
        }
    }

    float spillover;
    float adjustedPos;
    float targetRot;
    void Place(ConveyorLink link)
    {
        // Both parts are below perimeter, so one wrap keeps the sum in range.
        adjustedPos = rootPos + link.percent * perimeter;
        if (adjustedPos >= perimeter)
        {
            adjustedPos -= perimeter;
        }
        // Segments in order: straight from start along -z, turn at end, straight back along +z,
        // turn at start.
        if (adjustedPos < length)
        {
            link.rb.MovePosition(new Vector3(start.position.x, start.position.y, start.position.z - adjustedPos));
            link.rb.rotation = Quaternion.Euler(0, 0, 0);
        }
        else if (adjustedPos < length + curve)
        {
            // With the numbers above, adjustedPos 11.57 is halfway round, giving targetRot -90 and
            // a lift of endCapFix at 0.5 times 0.08.
            targetRot = -180 * ((adjustedPos - length) / curve);
            link.rb.MovePosition(end.position + (Vector3.up * (endCapFix.Evaluate(targetRot / -180))) * 0.08f);
            link.rb.rotation = Quaternion.Euler(targetRot, 0, 0);
        }
        else if (adjustedPos < length * 2 + curve)
        {
            link.rb.MovePosition(new Vector3(end.position.x, end.position.y, end.position.z + (adjustedPos - (length + curve))));
            link.rb.rotation = Quaternion.Euler(180, 0, 0);
        }
        else
        {
            // Continues the sweep from -180 to -360, so the link is upright again for the top
            // straight.
            targetRot = -180 - (180 * ((adjustedPos - (length * 2 + curve)) / curve));
            link.rb.MovePosition(start.position + (Vector3.up * (endCapFix.Evaluate((targetRot + 180) / -180))) * 0.08f);
            link.rb.rotation = Quaternion.Euler(targetRot, 0, 0);
        }
    }

    /// <summary>
    /// A stop request (0) is always taken and replaces a running ramp. Other requests are dropped
    /// while a ramp runs, so callers wait on changingSpeed first.
    /// </summary>
    public void ChangeSpeed(float newSpeed, float duration)
    {
        if (newSpeed == 0 || speedChangeThread == null || !speedChangeThread.IsRunning)
        {
            if (speed == 0)
            {
                GetComponent<AudioLoop>().Play();
            }
            // The previous ramp is stopped here, so only one ramp writes speed at a time.
            if (speedChangeThread != null && speedChangeThread.IsRunning)
            {
                speedChangeThread.Stop();
            }
            speedChangeThread = GlobalCoroutineContainer.AddThread(changeSpeedCoroutine(newSpeed, duration), this);
        }
    }

    IEnumerator changeSpeedCoroutine(float newSpeed, float duration)
    {
        float elapsed = 0;
        float oldSpeed = speed;
        while (elapsed < duration)
        {
            speed = oldSpeed + speedChangeCurve.Evaluate(elapsed / duration) * (newSpeed - oldSpeed);
            // Both pitch values equal the speed just set, so pitch is speed/6; for example, speed
            // 3 gives 0.5. Pitch is left unchanged when speeding up from a nonzero speed.
            if (newSpeed > oldSpeed && oldSpeed <= 0)
            {
                audioLoop.SetSourcePitch((oldSpeed + ((newSpeed - oldSpeed) * speedChangeCurve.Evaluate(elapsed / duration))) / 6);
            }
            else if (newSpeed < oldSpeed)
            {
                audioLoop.SetSourcePitch((oldSpeed - ((oldSpeed - newSpeed) * speedChangeCurve.Evaluate(elapsed / duration))) / 6);
            }
            elapsed += Time.deltaTime;
            yield return null;
        }

        if (newSpeed <= 0)
        {
            GetComponent<AudioLoop>().Stop();
        }
        // The last sample falls short of elapsed/duration 1, so speed is snapped to the target. A
        // duration of 0 skips the loop and sets it at once.
        speed = newSpeed;
        yield return null;
            
    }

    public bool changingSpeed
    {
        get
        {
            if (speedChangeThread != null && speedChangeThread.IsRunning)
            {
                return true;
            }
            return false;
        }
    }
}
