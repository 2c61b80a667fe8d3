/*
 * Hides the title object the first time thelma enters this trigger; later entries do nothing, and
 * a missing title is skipped.
 */
using UnityEngine;

public class hideTitle : MonoBehaviour {

    public GameObject thelma;
    public GameObject title;
    private bool firstPlay = true;

    // Use this for initialization
    void Start()
    {

    }

    //on collider
    void OnTriggerEnter(Collider other)
    {
        if (firstPlay && other.gameObject == thelma)
        {
            firstPlay = false;
            if (title)
            {
                title.SetActive(false);
            }
        }
    }
}
