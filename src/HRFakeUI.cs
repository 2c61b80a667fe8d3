/*
 * Shows a date line set once at start and a session clock built from real time since startup,
 * refreshed from Update.
 */
using System;
using UnityEngine;

public class HRFakeUI : MonoBehaviour
{
    [SerializeField]
    private TextMesh sessionTimerText;
    [SerializeField]
    private TextMesh worldTimeText;

    private int year;
    private float ticker;

    private float nextJobTimer;

    int minutes;
    int seconds;

    void Start()
    {
        year = DateTime.Now.Year + 12;
        // Escaped slashes stay literal whatever the culture's date separator is, and the year
        // digits are copied as literal characters.
        worldTimeText.text = System.DateTime.Now.ToString("MM\\/dd\\/" + year);
    }

    void Update()
    {
        UpdateText();
    }

    void UpdateText()
    {
        ticker += Time.deltaTime;
        if (ticker < 1f)
        {
            return;
        }

        minutes = Mathf.FloorToInt(Time.realtimeSinceStartup / 60F);
        // Example: 125.7 seconds gives minutes 2 and seconds 5, written as 2:05.
        seconds = Mathf.FloorToInt(Time.realtimeSinceStartup % 60F);

        if (seconds < 10)
        {
            sessionTimerText.text = minutes + ":0" + seconds;
        }
        else
        {
            sessionTimerText.text = minutes + ":" + seconds;
        }
    }
}
