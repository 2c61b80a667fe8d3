/*
 * Keyboard test controls. B spawns 15 boids near (0, 5, -15); A sets the swarm to chase; N grows
 * the nesting doll up from zero scale. Holding M animates the sphere material and widens its
 * vacuum, and letting go settles both back.
 */
using UnityEngine;

public class StageQueues : MonoBehaviour
{
    public BoidController boidController;

    public Material sphereMat;

    public GameObject nestingDoll;

    public VVRConsumer sphereVac;

    float SphereUpdateTimer = 0;
    float SphereUpdateThreshold = .5f;

    bool scaleUpNesting = false;

    private void Start()
    {
        nestingDoll.transform.localScale = Vector3.zero;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.B))
        {
            GameObject BOIDSWARM = Instantiate(new GameObject());
            BOIDSWARM.transform.parent = EagerScenes.instance.activeScene.transform;
            BOIDSWARM.name = "BOIDSWARM";
            for (var i = 0; i < 15; i++)
            {
                boidController.Spawn(new Vector3(0, 5, -15) + Random.insideUnitSphere * 2);
            }

            print("madeBoids");
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            boidController.SetSwarmBehavior(ObjectBoid.behaviorMode.chase);
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            scaleUpNesting = true;
            nestingDoll.SetActive(true);
        }

        if (scaleUpNesting)
        {
            // Each frame closes 5·dt of the gap, about 8% at 60 fps. The scale snaps to one once x
            // passes 0.99.
            if (nestingDoll.transform.localScale.x > .99f)
            {
                nestingDoll.transform.localScale = Vector3.one;
                scaleUpNesting = false;
            }
            nestingDoll.transform.localScale = Vector3.Lerp(nestingDoll.transform.localScale, Vector3.one, 5 * Time.deltaTime);
        }

        // Procedural Sphere
        if (Input.GetKey(KeyCode.M))
        {
            SphereUpdateTimer += Time.deltaTime;
            // After the first 0.5 s held, the suck strength is redrawn at random intervals of
            // 0–0.2 s. Perlin noise gives about 0.2–1.2.
            if(SphereUpdateTimer > SphereUpdateThreshold)
            {
                sphereMat.SetFloat("_SuckStrength", .2f + Mathf.PerlinNoise(Time.time * 2, 0));
                SphereUpdateTimer = 0;
                SphereUpdateThreshold = Random.Range(0f, .2f);
            }

            // Noise speed
            sphereMat.SetFloat("_NoiseSpeed", 10f + 150f * Mathf.PerlinNoise(Time.time * 5, 1));

            // Noise height
            sphereMat.SetFloat("_NoiseHeight", .1f * (.5f - Mathf.PerlinNoise(Time.time * 3, 2)));

            // Vacuum
            sphereVac._nearFoodTrigger.enabled = true;
            sphereVac.restPower = Random.Range(0.3f, 1);
            sphereVac.restRange = 2.2f + Mathf.PerlinNoise(Time.time, 0) * 1f;
            sphereVac.activeRange = 2.3f;
            sphereVac.activePower = 2.0f;
            sphereVac.suckRate = -50;
            sphereVac._mouthRadius = 1.5f;
        }
        else
        {
            // Glitch
            sphereMat.SetFloat("_SuckStrength", 1f);
            sphereMat.SetFloat("_NoiseSpeed", 50);
            sphereMat.SetFloat("_NoiseHeight", -.003f);
            sphereMat.SetFloat("_SuckHeight", .03f);
            SphereUpdateTimer = 0;

            // Vacuum
            sphereVac.restPower = Mathf.Lerp(sphereVac.restPower, .3f, 2 * Time.deltaTime);
            sphereVac.restRange = Mathf.Lerp(sphereVac.restRange, .5f, 2 * Time.deltaTime);
            sphereVac.activeRange = 1.0f;
            sphereVac.activePower = 2.0f;
            sphereVac.suckRate = -10;
            sphereVac._mouthRadius = .4f;
        }

        
    }
}
