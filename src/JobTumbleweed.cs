/*
 * Base for the tumbleweed job. It holds the static instance, prop spawn rates, the four stage
 * speeds, scene references and stats, and it refreshes the elapsed-time text.
 */
using UnityEngine;
using Edelweiss.Coroutine;
using System;

public class JobTumbleweed : SceneBehaviorJob
{
    public static JobTumbleweed instance;

    [Header("Tumbleweed Settings:")]
    public Vector3 respawnPoint = Vector3.zero;
    [Header("Tumbleweed Settings:")]
    public Vector3 tumblePosLastFrame;


    [Header("Obstacle Spawns:")]
    public float spawnRate = 0.1f;
    [Range(0, 1)]
    public float cactusRate = 0.3f;
    [Range(0, 1)]
    public float fenceRate = 0.3f;
    [Range(0, 1)]
    public float rockRate = 0.3f;

    [Header("Speed Setting:")]
    [Range(0, 10)]
    public float easySpeed = 1f;
    [Range(0, 10)]
    public float mediumSpeed = 1.8f;
    [Range(0, 10)]
    public float hardSpeed = 3.2f;
    [Range(0, 10)]
    public float insaneSpeed = 5f;

    [Header("References:")]
    public ConveyorLooper conveyor;
    public ConveyorPropSpawner spawner;
    public GameObject leafblower;
    public GameObject pedestal;
    public TextMesh scoreText;
    public TextMesh fallText;
    public TextMesh timeText;

    protected Edelweiss.Coroutine.SafeCoroutine resetThread;
    protected bool whistling;

    [HideInInspector]
    public float currMaxSpeed;

    [Header("Stats:")]
    public int score;
    public int falls;

    [Header("Reviews:")]
    public JobReviewScriptableObject badReview;
    public JobReviewScriptableObject goodReview;

    void FixedUpdate()
    {
        ticker += Time.deltaTime;
        timer += Time.deltaTime;
        // ticker resets once past 1 second, so the text updates about once a second while timer
        // keeps the total. For example, timer 125.3 shows "2:05".
        if (ticker > 1)
        {
            minutes = Mathf.FloorToInt(timer / 60f);
            seconds = Mathf.FloorToInt(timer % 60f);
            if (seconds < 10)
            {
                timeText.text = minutes + ":0" + seconds;
            }
            else
            {
                timeText.text = minutes + ":" + seconds;
            }
            ticker = 0f;
        }
    }

    protected float ticker;
    protected float timer;
    protected int minutes;
    protected int seconds;

    /// <summary>
    /// Each rate is divided by the sum, so the three shares add to 1. With 0.3 each, every share is
    /// 1/3, and the spawner tests its roll against cactus, then against cactus plus fence.
    /// </summary>
    public float cactusRateNormalized
    {
        get { return cactusRate / totalPropRate; }
    }
    public float fenceRateNormalized
    {
        get { return fenceRate / totalPropRate; }
    }
    public float rockRateNormalized
    {
        get { return rockRate / totalPropRate; }
    }
    public float totalPropRate
    {
        get { return cactusRate + fenceRate + rockRate; }
    }
}
