/*
 * Makes a button that, when pressed while grabbable, invokes onClickEvent and sets hasBeenPressed
 * for one frame.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Collections;

public class ObjectButton : ObjectBase {

    [SerializeField]
    public UnityEvent onClickEvent;

    [HideInInspector]
    public bool hasBeenPressed;

    /// <summary>
    /// Only sets isButton; base.Awake is not called.
    /// </summary>
    protected override void Awake()
    {
        isButton = true;
    }

    public override void OnButtonPress()
    {
        if (!ungrabbable)
        {
            base.OnButtonPress();

            hasBeenPressed = true;
            StartCoroutine(ToggleButton());

            if (onClickEvent != null)
            {
                // Invoke all listeners for the onClick event, if any have been registered.
                onClickEvent.Invoke();
            }
        }
    }

    /// <summary>
    /// The yield defers the reset by one frame.
    /// </summary>
    IEnumerator ToggleButton()
    {
        yield return null;
        hasBeenPressed = false;
    }

}
