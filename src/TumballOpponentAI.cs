/*
 * Drives the opponent character in the tumbleweed game. On each Update while scene.gameOn is true,
 * a timer counts up to a random interval. It then either pushes its own ball toward the nearest
 * gate (offense) or pushes the player's ball away from that ball's nearest gate (defense), plays a
 * dialogue line, and rolls a new interval. The push itself is the InitiateBlowForce coroutine,
 * which applies force over BlowForceDuration. The same force value raises the character from below
 * ground and drives its rotation script and particles.
 */
using UnityEngine;
using System.Collections;


public class TumballOpponentAI : MonoBehaviour 
{
    [Range(0, 1)]
    public float OffenseBalance = 1f;
    public float MinTimeBetweenMoves;
    public float MaxTimeBetweenMoves;

    float timeTilNextMove;
    float moveTimer;

    public InfiniteTumballSceneBehavior scene;

    public float MinAimTweakDegrees;
    public float MaxAimTweakDegrees;
    public float MinBlowForce = 2.0f;
    public float MaxBlowForce = 5.0f;
    public float RotationMult;


    public AnimationCurve BlowForceRamp;
    public float BlowForceDuration;

    public RotateObject RotationScript;
    public AnimationCurve PositionRamp;

    public ParticleSystem particles;
    ParticleSystem.EmissionModule emissionMod;

    public VVRDialogueSource DialogSource;
    public NPCDialogueClip[] DialogClips;
    int lastDialogPlayed = -1;

    void Start()
    {
        ResetMoveTimer();
        transform.position = Vector3.down * 4;
        emissionMod = particles.emission;
    }
	
	void Update()
    {
        if (!scene.gameOn)
        {
            return;
        }

        moveTimer += Time.deltaTime;

        if (moveTimer >= timeTilNextMove)
        {

            // OffenseBalance is the chance of offense: a value of 0.7 against a uniform roll in
            // 0..1 gives offense about 70% of the time.
            bool playOffense = OffenseBalance > Random.Range(0, 1.0f);

            if (playOffense)
            {
                MakeOffensiveMove();
            }
            else
            {
                MakeDefensiveMove();
            }

            // Picks a clip different from the last one by drawing from the indices below the top
            // one and shifting up any draw at or past the last index. With 4 clips and last = 2,
            // draws 0, 1, 2 become 0, 1, 3. On the first move any clip may play.
            int dialogNum = Random.Range(0, DialogClips.Length - 1);
            if (lastDialogPlayed == -1)
            {
                dialogNum = Random.Range(0, DialogClips.Length);
            }
            else
            {
                if (dialogNum >= lastDialogPlayed)
                    dialogNum++;
            }
            DialogSource.ForcePlayClipOverwrite(DialogClips[dialogNum]);
            lastDialogPlayed = dialogNum;

            ResetMoveTimer();
        }
	}

    void ResetMoveTimer()
    {
        // Uses the float overload of Random.Range, so the next move comes at any time between the
        // two limits.
        timeTilNextMove = Random.Range(MinTimeBetweenMoves, MaxTimeBetweenMoves);
        moveTimer = 0;
    }

    void MakeOffensiveMove()
    {
        Debug.Log("Making offensive move");
        Collider opponentTorso = scene.OpponentTumbleweed;

        TumballGate bestTargetGate = null;
        float bestDistance = float.MaxValue;

        for (int i = 0; i < scene.Gates.Length; i++)
        {
            TumballGate gate = scene.Gates[i];
            // The target is the gate nearest the opponent's ball, leaving out
            // scene.lastOpponentGate.
            if (gate == scene.lastOpponentGate)
            {
                continue;
            }

            float distance = Vector3.Distance(opponentTorso.transform.position, gate.transform.position);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestTargetGate = gate;
            }
        }

        // The aim runs from the ball toward the gate, flattened to the ground plane. It is then
        // turned by a random angle between MinAimTweakDegrees and MaxAimTweakDegrees to a random
        // side; Mathf.Sign gives 1 or -1, and 1 when the roll is 0.
        Vector3 blowDirection = (bestTargetGate.transform.position - opponentTorso.transform.position);
        blowDirection.y = 0;
        blowDirection = blowDirection.normalized;

        float blowRandomDirection = Mathf.Sign(Random.Range(-1f, 1f));
        blowDirection = Quaternion.Euler(0, Random.Range(MinAimTweakDegrees, MaxAimTweakDegrees) * blowRandomDirection, 0) * blowDirection;

        // The character is placed one unit behind the ball along the push, at height -2.5, and the
        // coroutine raises it from there toward 0.
        Vector3 adjustedPosition = opponentTorso.transform.position - blowDirection;
        adjustedPosition.y = -2.5f;
        
        transform.rotation = Quaternion.LookRotation(blowDirection, Vector3.up);

        GlobalCoroutineContainer.AddThread(InitiateBlowForce(blowDirection, adjustedPosition, opponentTorso.attachedRigidbody), this);
    }

    void MakeDefensiveMove()
    {
        Debug.Log("Making defensive move");
        Collider playerTorso = scene.PlayerTumbleweed;

        TumballGate bestTargetGate = null;
        float bestDistance = float.MaxValue;

        for (int i = 0; i < scene.Gates.Length; i++)
        {
            TumballGate gate = scene.Gates[i];
            if (gate == scene.lastPlayerGate)
            {
                continue;
            }

            float distance = Vector3.Distance(playerTorso.transform.position, gate.transform.position);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestTargetGate = gate;
            }
        }

        // Reversed from offense: the direction runs from the gate to the player's ball, so the
        // push moves that ball away from the gate nearest it.
        Vector3 blowDirection = (playerTorso.transform.position - bestTargetGate.transform.position);
        blowDirection.y = 0;
        blowDirection = blowDirection.normalized;

        float blowRandomDirection = Mathf.Sign(Random.Range(-1f, 1f));
        blowDirection = Quaternion.Euler(0, Random.Range(MinAimTweakDegrees, MaxAimTweakDegrees) * blowRandomDirection, 0) * blowDirection;
        
        Vector3 adjustedPosition = playerTorso.transform.position - blowDirection;
        adjustedPosition.y = -2.5f;
        
        transform.rotation = Quaternion.LookRotation(blowDirection, Vector3.up);

        GlobalCoroutineContainer.AddThread(InitiateBlowForce(blowDirection, adjustedPosition, playerTorso.attachedRigidbody), this);
    }

    IEnumerator InitiateBlowForce(Vector3 direction, Vector3 initPos, Rigidbody tumbleweed)
    {
        float timer = 0;
        // Each push rolls one strength, and the ramp shapes it over time. With blowForce 4 and
        // BlowForceRamp(0.5) = 0.5, halfway through the push the ball gets AddForce of 2 along
        // direction that frame. The rotation is 2 times RotationMult on z, particle speed is 3 and
        // emission is 6.
        float blowForce = Random.Range(MinBlowForce, MaxBlowForce);

        while (timer < BlowForceDuration)
        {
            timer += Time.deltaTime;
            float t = Mathf.Clamp01(timer / BlowForceDuration);
            
            float forceMult = BlowForceRamp.Evaluate(t) * blowForce;
            
            tumbleweed.AddForce(direction * forceMult);
            RotationScript.rotation = Vector3.forward * forceMult * RotationMult;

            // LerpUnclamped lets a PositionRamp value outside 0..1 move the character above 0 or
            // below its start height. The last frame's position is kept when the loop ends.
            transform.position = Vector3.LerpUnclamped(initPos, new Vector3(initPos.x, 0, initPos.z), PositionRamp.Evaluate(t));
            particles.startSpeed = forceMult * 1.5f;
            emissionMod.rate = forceMult * 3;
            yield return null;
        }
	}
}
