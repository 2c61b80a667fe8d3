/*
 * Runs a scripted sequence that puts the vacuum in the player's manipulator and gives up to ten
 * seconds to vacuum the chaz head below half its value. It then hands each word list in turn to
 * the boid swarm to build. Once a word is built, its letters become consumable, and the loop waits
 * until less than 15 percent of their value remains before moving on. evalConsumed supplies the
 * remaining fraction for these checks, and the end of the words (or debugQuick) takes off all
 * headsets.
 */
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using UnityEngine;

public class RadioBaitScript : SceneBehaviorManager
{
	public BoidController boidSwarm;
	public VVRConsumable chazHead;
	public bool debugQuick;
	public ObjectBase vacuumBase;
	public List<VVRConsumable> wordOne;
	public List<VVRConsumable> wordTwo;
	public List<VVRConsumable> wordThree;
	public List<VVRConsumable> wordFour;
	public List<VVRConsumable> wordFive;
	public List<VVRConsumable> worldSix;
    public AudioClip chazDead;

    private List<List<VVRConsumable>> words = new List<List<VVRConsumable>>();

	private void Start()
    {
        // Word lists are added in this order, which is the order the swarm builds them.
        words.Add(wordOne);
        words.Add(wordTwo);
        words.Add(wordThree);
        words.Add(wordFour);
        words.Add(wordFive);
    }

    protected override void OnFirstTimeSceneActivated()
	{
		this.AddThread(radioBaitSequence());
	}

	IEnumerator radioBaitSequence()
    {
		Debug.Log("StartedCoroutine");

		//grab the vacuum into the character manipulator
		Manipulator.instance.Grab(vacuumBase, vacuumBase.transform.position, true);

		//wait 10s for the player to vacuum up the chaz
		float timer = 10;

		// Waits while more than half the head's capped value remains and time is left; 4 of 10
		// remaining (0.4) ends the wait.
		while ((chazHead.currentVacuumValueCapped / chazHead.totalVacuumValue) > 0.5 && timer > 0)
		{
			timer -= Time.deltaTime;
			yield return null;
		}

		// The death sound plays only if the half mark was reached, not when the timer ran out
		// first.
		if ((chazHead.currentVacuumValueCapped / chazHead.totalVacuumValue) <= 0.5)
        {
			AudioSource.PlayClipAtPoint(chazDead, chazHead.transform.position, 0.7f);
		}

		if (debugQuick)
        {
			EagerHeadsetManager.SetCanRemoveHeadset(true);
			EagerScenes.instance.TakeOffAllHeadsets();
			yield break;
		}

		//loop through the words
		for (int i = 0; i < words.Count; i++)
		{
			//add the word to the swarm
			boidSwarm.toConstruct.AddRange(words[i]);

			//activate them
			foreach(VVRConsumable letter in words[i])
            {
				letter.gameObject.SetActive(true);
			}

			//set the mode to construct
			boidSwarm.SetSwarmBehavior(ObjectBoid.behaviorMode.construct);

			//wait until the player paints it
			while (boidSwarm.toConstruct.Count > 0)
			{
				// Each frame, any boid that has left construct mode is put back into it until
				// toConstruct is empty.
				foreach(ObjectBoid boid in boidSwarm.boidList)
                {
					if (boid.currentBehavior != ObjectBoid.behaviorMode.construct)
						boid.SetBehaviorMode(ObjectBoid.behaviorMode.construct);
                }

				// On the last word only, while more than half its value remains,
				// RemoveHeadset(false) is called on every frame of this loop.
				if (i + 1 >= words.Count && evalConsumed(words[i]) > 0.5f) 
				{
					EagerHeadsetManager.instance.RemoveHeadset(false);
                }

				yield return null;
			}

			// Letters become consumable and are destroyed when consumed only after the swarm has
			// finished building the word.
			foreach(VVRConsumable letter in words[i])
            {
				letter.unconsumable = false;
				letter.destroyOnConsume = true;
            }

			//wait until they're consumed
			while (evalConsumed(words[i]) > 0.15f)
			{
				yield return null;
			}
		}

		EagerHeadsetManager.SetCanRemoveHeadset(true);
		EagerScenes.instance.TakeOffAllHeadsets();
	}

	/// <summary>
	/// Returns remaining capped value over total value across the list; values 2 and 3 out of
	/// totals 5 and 5 give 0.5.
	/// </summary>
	float evalConsumed(List<VVRConsumable> consumables)
    {
		float totalTotal = 0;
		float totalCurrent = 0;
        foreach (VVRConsumable consumable in consumables)
        {
			totalTotal += consumable.totalVacuumValue;
			totalCurrent += consumable.currentVacuumValueCapped;
        }

		return totalCurrent / totalTotal;
    }
	
	/// <summary>
	/// Returns true as soon as any wordList entry is also in controllerList; an empty wordList
	/// gives false.
	/// </summary>
	bool listOverlap(List<VVRConsumable> controllerList, List<VVRConsumable> wordList)
    {
        foreach (VVRConsumable consumable in wordList)
        {
			if (controllerList.Contains(consumable))
            {
				return true;
            }
        }

		return false;
    }
}
