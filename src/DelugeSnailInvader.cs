/*
 * Pushes this ObjectBase toward the Player-tagged object: every 0.1 seconds it adds a force along
 * the direction to the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelugeSnailInvader : ObjectBase {

    public float moveSpeedMin = 5f,
        moveSpeedMax = 15f,
        moveTimeMin,
        moveTimeMax;

    GameObject player;

    WaitForSeconds snailWait;

    protected override void Start()
    {
        base.Start();

        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag("Player");
        }

        StartCoroutine(MoveSnail());
    }

    IEnumerator MoveSnail()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            print("JUMP");
            // Normalizing removes distance from the push, so only the random value between
            // moveSpeedMin and moveSpeedMax sets its strength.
            rb.AddForce((player.transform.position - transform.position).normalized * Random.Range(moveSpeedMin, moveSpeedMax));
        }
    }
}
