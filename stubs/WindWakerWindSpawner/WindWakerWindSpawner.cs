// Stand-in for the outside stylised-wind package's WindWakerWindSpawner: holds its settings and spawns wind-streak
// objects around itself at random intervals; each drifts along the wind with a sideways wobble and is destroyed when
// its lifespan ends.
using System.Collections.Generic;
using UnityEngine;

public class WindWakerWindSpawner : MonoBehaviour
{
    public Vector3 _windVector = Vector3.forward;
    public float _windSpeedMin = 1f;
    public float _windSpeedMax = 7f;
    public float lifespanMin = 0.75f;
    public float lifespanMax = 5f;
    public float spawnTimeRangeSecondsMin = 0.2f;
    public float spawnTimeRangeSecondsMax = 1f;
    // How far apart in phase the streaks' wobbles are (in wobble periods).
    public float asynchronicity = 2f;
    // Largest sideways wobble of a streak on each axis.
    public Vector3 curvinessMax = new Vector3(0.5f, 1.5f, 1.5f);
    // Streaks start at random inside a box of this size centred on the spawner.
    public Vector3 spawnAreaSize = new Vector3(10f, 5f, 10f);

    class Streak
    {
        public GameObject gameObject;
        public Vector3 origin, velocity, curviness;
        public float age, lifespan, phase;
    }

    readonly List<Streak> streaks = new List<Streak>();
    float nextSpawn;

    void OnEnable()
    {
        nextSpawn = Random.Range(spawnTimeRangeSecondsMin, spawnTimeRangeSecondsMax);
    }

    void Update()
    {
        nextSpawn -= Time.deltaTime;
        while (nextSpawn <= 0f)
        {
            Spawn();
            nextSpawn += Mathf.Max(0.001f, Random.Range(spawnTimeRangeSecondsMin, spawnTimeRangeSecondsMax));
        }

        for (int i = streaks.Count - 1; i >= 0; i--)
        {
            Streak s = streaks[i];
            s.age += Time.deltaTime;
            if (s.gameObject == null || s.age >= s.lifespan)
            {
                if (s.gameObject != null) Destroy(s.gameObject);
                streaks.RemoveAt(i);
                continue;
            }
            float wobble = Mathf.Sin((s.age / s.lifespan + s.phase) * 2f * Mathf.PI);
            s.gameObject.transform.position = s.origin + s.velocity * s.age + s.curviness * wobble;
        }
    }

    void OnDisable()
    {
        foreach (Streak s in streaks) if (s.gameObject != null) Destroy(s.gameObject);
        streaks.Clear();
    }

    void Spawn()
    {
        Vector3 direction = _windVector.sqrMagnitude > 0f ? _windVector.normalized : Vector3.zero;
        Streak s = new Streak();
        s.origin = transform.position + new Vector3(
            Random.Range(-0.5f, 0.5f) * spawnAreaSize.x,
            Random.Range(-0.5f, 0.5f) * spawnAreaSize.y,
            Random.Range(-0.5f, 0.5f) * spawnAreaSize.z);
        s.velocity = direction * Random.Range(_windSpeedMin, _windSpeedMax);
        s.curviness = new Vector3(
            Random.Range(0f, curvinessMax.x),
            Random.Range(0f, curvinessMax.y),
            Random.Range(0f, curvinessMax.z));
        s.lifespan = Random.Range(lifespanMin, lifespanMax);
        s.phase = Random.Range(0f, asynchronicity);
        s.gameObject = new GameObject("WindStreak");
        s.gameObject.transform.SetParent(transform, true);
        s.gameObject.transform.position = s.origin;
        streaks.Add(s);
    }
}
