/*
 * Holds a public plugged-in flag for an outlet, false by default.
 */
using UnityEngine;

public class WhaleOutlet : MonoBehaviour {

    public bool isPluggedIn = false;
}
