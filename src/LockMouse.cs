/*
 * Declares an empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockMouse : MonoBehaviour {
}
