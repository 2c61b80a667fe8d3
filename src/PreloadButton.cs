/*
 * Exposes Click, which raises onClicked; PreloadPointer calls it when the controller button is
 * pressed over the button.
 */
using UnityEngine;
using UnityEngine.Events;

public class PreloadButton : MonoBehaviour
{
    public UnityEvent onClicked;

    public void Click()
    {
        onClicked.Invoke();
    }
}
