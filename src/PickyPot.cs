/*
 * A pot that plants only its chosen pottable, and only when that object is not already potted, the
 * pot is empty and the pot itself is not held through the leash. While the pot is empty its smash
 * threshold is infinite; once planted it uses plantedSmashVelocityMin.
 */
using UnityEngine;

public class PickyPot : Pot {
  public ObjectPottable pickedPottable;
  public float plantedSmashVelocityMin = 1f;

  private void Update() {
    if (plant == null) {
      smashVelocityMin = float.PositiveInfinity;
    }
    else {
      smashVelocityMin = plantedSmashVelocityMin;
    }
  }

  protected override void OnTriggerEnter(Collider other) {
    if (pickedPottable != null && other.GetComponent<ObjectPottable>() == pickedPottable &&
     !other.GetComponent<ObjectPottable>().isPotted && plant == null && this != EagerMaster.instance.leashGrabbed) {
      // The chosen object is stored before PotThePlant is called with it.
      plantObjectBase = other.GetComponent<ObjectPottable>();
      PotThePlant(other.gameObject);
    }
  }
}
