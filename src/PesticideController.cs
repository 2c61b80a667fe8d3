/*
 * Each frame, scales a particle system's emission rate and start speed by how upright this object
 * stands.
 */
using UnityEngine;

public class PesticideController : MonoBehaviour
{
    public ParticleSystem waterParticleSystem;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The dot product is 1 when upright, 0 when horizontal and clamped to 0 when tipped
        // further; upright gives rate 50 and speed 1.
        float val = Mathf.Clamp(Vector3.Dot(transform.up, Vector3.up), 0f, 1f);
        ParticleSystem.EmissionModule em = waterParticleSystem.emission;
        ParticleSystem.MinMaxCurve rate = em.rate;
        rate.constant = 50f * val;
        em.rate = rate;
        waterParticleSystem.startSpeed = 1f * val;

    }
}
