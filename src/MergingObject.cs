/*
 * Keeps one object from a fixed list active at a time and steps to the next on each call, wrapping
 * at the end.
 */
using UnityEngine;

public class MergingObject : MonoBehaviour
{
    private int gameObjectIndex;

    [SerializeField]
    private GameObject[] gameObjects;

    private void Start()
    {
        gameObjects[0].SetActive(false);

        // The integer overload of Random.Range excludes its maximum, and NextGameObject advances
        // the index before showing, so with 3 objects a roll of 2 shows object 0.
        gameObjectIndex = Random.Range(0, gameObjects.Length);
        NextGameObject();
    }

    public void NextGameObject()
    {
        gameObjects[gameObjectIndex].SetActive(false);
        gameObjectIndex++;

        if(gameObjectIndex >= gameObjects.Length)
        {
            gameObjectIndex = 0;
        }

        gameObjects[gameObjectIndex].SetActive(true);
    }
}
