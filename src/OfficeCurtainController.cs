/*
 * Drives the curtain animation's normalized time toward a target openness using SmoothDamp, with a
 * smoothing time of 1/curtainSpeed. While the curtain is under 85% open, the teleport blocker
 * stays enabled. After Open, SetTargetCurtainOpenness is ignored, so the curtain stays fully open.
 */
using UnityEngine;

public class OfficeCurtainController : MonoBehaviour {
  [SerializeField] private Collider teleportBlocker;

  private float targetCurtainT;
  private float curtainT;
  private bool opened;
  private float curtainVel;

  private Animator mAnimator;

  [SerializeField] private float curtainSpeed = 1f;

  // Use this for initialization
  void Start () {
    mAnimator = GetComponent<Animator>();
  }
	
	// Update is called once per frame
	void Update () {
    curtainT = Mathf.SmoothDamp(curtainT, targetCurtainT, ref curtainVel, 1f/curtainSpeed);

    // Playing the state at an explicit normalized time each frame scrubs the animation instead of
    // letting it run on its own.
    mAnimator.Play("OfficeDoorLift", -1, curtainT);

    teleportBlocker.enabled = curtainT < 0.85f;
  }

  public void SetTargetCurtainOpenness(float newValue) {
    if (!opened)
      targetCurtainT = Mathf.Clamp01(newValue);
  }

  public void Open() {
    targetCurtainT = 1f;
    opened = true;
  }
}
