/*
 * The first time thelma enters this trigger, plays this object's AudioSource and hides title if
 * set; firstPlay makes every later entry do nothing.
 */
using UnityEngine;

public class spookyPlayer : MonoBehaviour {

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
            GetComponent<AudioSource>().Play();
            firstPlay = false;
            if (title)
            {
                title.SetActive(false);
            }
        }   
    }
}
