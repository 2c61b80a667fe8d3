/*
 * Stages an automatic ping-pong rally between two characters. Update starts a new point after a
 * random delay: 0.1–1.1 s for the first, then 5–13 s. This continues until EndMatch, which the E
 * key also calls; it stops the service, disables colliderParent and switches the ball to the less
 * bouncy material. Each point swaps the server and turns every character's eyes toward the ball.
 * It then runs a Service coroutine that waits for the ball to be inactive, respawns it at the
 * server's spot, tosses it up, swings the server's paddle toward the receiver and pushes the ball
 * that way with a little random spin.
 */
using System.Collections;
using UnityEngine;

public class PingPongMatch : MonoBehaviour {
  public ChazController chazA;
  public ChazController chazB;
  public ChazController chazRef;
  public GameObject ball;
  public Transform serviceA;
  public Transform serviceB;
  public GameObject colliderParent;
  public Rigidbody paddleA;
  public Rigidbody paddleB;
  public PhysicMaterial superBouncy;
  public PhysicMaterial kindaBouncy;

  private float pointThreshold = 10f;
  private float t;
  private bool chazAServing = true;

  private Rigidbody ballBody;
  private bool matchOver;
  private Collider ballCollider;

  private ChazController server;
  private ChazController receiver;
  private Transform serviceT;
  private Transform receiverT;
  private Rigidbody serverPaddle;

  private Edelweiss.Coroutine.SafeCoroutine serviceRoutine;

  private void Awake() {
    ballBody = ball.GetComponent<Rigidbody>();
    pointThreshold = Random.Range(0.1f,1.1f);
    ballCollider = ball.GetComponent<Collider>();
    ballCollider.material = superBouncy;
  }

  private void Update() {

    if (!matchOver) {
      t += Time.deltaTime;
      if (t > pointThreshold) {
        newPoint();
        t = 0;
        pointThreshold = Random.Range(5f, 13f);
      }
    }
    
  if (Input.GetKeyDown(KeyCode.E))
      EndMatch();
  }

  public void EndMatch() {
    if (serviceRoutine != null && serviceRoutine.IsRunning)
      serviceRoutine.Stop();

    matchOver = true;
    colliderParent.SetActive(false);
    ballCollider.material = kindaBouncy;
  }

  private void newPoint() {
    // The flag is flipped before the roles are chosen, so the first point, starting from true, is
    // served by chazB.
    chazAServing = !chazAServing;
    server = chazAServing ? chazA : chazB;
    receiver = !chazAServing ? chazA : chazB;
    serviceT = chazAServing ? serviceA : serviceB;
    receiverT = !chazAServing ? serviceA : serviceB;
    serverPaddle = chazAServing ? paddleA : paddleB;
    chazA.EyeLookAt(ball.transform);
    chazB.EyeLookAt(ball.transform);
    if (chazRef != null)
      chazRef.EyeLookAt(ball.transform);

    server.LazerObject(ball, false);
    receiver.ReStraighten();

    // Any unfinished service is stopped first, so two coroutines never drive the same ball.
    if (serviceRoutine != null && serviceRoutine.IsRunning)
      serviceRoutine.Stop();

    serviceRoutine = GlobalCoroutineContainer.AddThread(Service(), this);
  }

  IEnumerator Service() {
    // This coroutine never deactivates the ball itself; it only proceeds once the ball is
    // inactive.
    while (ball.activeSelf) {
      yield return null;
    }
    yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.1f, this);
    // Velocity is zeroed before teleporting so the old motion does not carry into the serve.
    ballBody.velocity = Vector3.zero;
    ball.transform.position = serviceT.position;
    ball.SetActive(true);
    yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.6f, this);
    server.ReStraighten();
    ballBody.AddForce(Vector3.up * Random.Range(0.2f, 0.6f), ForceMode.Impulse);
    yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
    // The paddle gets a 6.5–8.8 impulse along the line between the service points; the 0.2 s wait
    // lets it swing before the ball gets its own push.
    serverPaddle.AddForce((receiverT.position - serviceT.position).normalized * Random.Range(6.5f, 8.8f), ForceMode.Impulse);
    yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.2f, this);
    ballBody.AddForce((receiverT.position - serviceT.position).normalized * Random.Range(1.5f, 2.5f), ForceMode.Impulse);
    ballBody.AddForce(Random.onUnitSphere * Random.Range(0.5f, 0.7f), ForceMode.Impulse);
    serviceRoutine = null;
    yield break;
  }

}
