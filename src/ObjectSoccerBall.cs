/*
 * On entering a trigger named SoccerGoal, plays the touchdown clip and calls Satisfaction; entries
 * are ignored while isSatisfied is set.
 */
using UnityEngine;

public class ObjectSoccerBall : ObjectBase 
{
  
  public AudioClip touchdown;

  void OnTriggerEnter(Collider other)
  {
    if (isSatisfied)
    {
      return;
    }

    if (other.name == "SoccerGoal")
    {
      AudioSource.PlayClipAtPoint(touchdown, transform.position);
      Satisfaction();
    }
  }
}
