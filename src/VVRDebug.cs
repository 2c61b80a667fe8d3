/*
 * Gates the debug tools on PersistentDataManager allowing debug. The D key toggles the debug
 * interface. While that interface is closed, controller clicks are counted, and a press or release
 * within 0.3 s of the last keeps the count. Releasing the fourth click within 0.8 s toggles the
 * log display unless the panel type is Disabled. Holding it past 0.8 s toggles the interface
 * instead.
 */
using UnityEngine;

using Edelweiss.Coroutine;

public class VVRDebug : MonoBehaviour
{
    private const int numClicksForActivation = 4;
    private const float clickCounterResetTime = 0.3f;
    private const float lastClickDebugInterfaceHoldTime = 0.8f;

    public static VVRDebug instance;

    [UnityEngine.SerializeField] private VVRLogDisplay logDisplay;
    [UnityEngine.SerializeField] private VVRDebugInterface debugInterface;

    [UnityEngine.SerializeField] public ObjectButton debugButton1;
    [UnityEngine.SerializeField] public ObjectButton debugButton2;

    [UnityEngine.SerializeField] public ObjectToggle dialogueSpeedUpToggle;
    [UnityEngine.SerializeField] public ObjectToggle debugToggle1;
    [UnityEngine.SerializeField] public ObjectToggle debugToggle2;

    private int clickCount = 0;
    private float clickResetTimer = 0;
    private float clickHoldTimer = 0;

	void Awake()
    {
        instance = this;
        if (!PersistentDataManager.GetCanActivateDebug())
        {
            // With debug not allowed, the log display is hidden once here, and Update does
            // nothing.
            logDisplay.Activate(false);
            return;
        }
    }

    public void DeactivateInterface()
    {
        debugInterface.Activate(false);
        clickCount = 0;
    }

    void Update()
    {
        if (PersistentDataManager.GetCanActivateDebug())
        {
            if (Input.GetKeyDown(KeyCode.D))
            {
                debugInterface.ToggleActive();
            }

            if (!debugInterface.activated)
            {
                if (GvrController.ClickButtonDown)
                {
                    clickCount++;
                }

                // clickHoldTimer still holds the length of this press here, because the timers are
                // reset only further down on the release frame.
                if (GvrController.ClickButtonUp && clickCount >= numClicksForActivation && clickHoldTimer < lastClickDebugInterfaceHoldTime)
                {
                    if (PersistentDataManager.GetDebugPanelType() != DebugPanelType.Disabled)
                    {
                        logDisplay.ToggleActive();
                    }
                    clickCount = 0;
                }

                // Fires while the button is still held, and resetting clickCount stops it toggling
                // again on later frames.
                if (clickCount >= numClicksForActivation && clickHoldTimer > lastClickDebugInterfaceHoldTime)
                {
                    debugInterface.ToggleActive();
                    clickCount = 0;
                }

                // Every press or release zeroes both timers. While released, clickResetTimer
                // therefore measures the gap since the last edge, and while held, clickHoldTimer
                // measures the current press.
                if (GvrController.ClickButtonDown || GvrController.ClickButtonUp)
                {
                    clickResetTimer = 0;
                    clickHoldTimer = 0;
                }

                if (GvrController.ClickButton)
                {
                    clickHoldTimer += Time.deltaTime;
                }
                else
                {
                    clickResetTimer += Time.deltaTime;
                }

                // A released gap of 0.3 s or more drops the count, so the clicks must come in
                // quick succession.
                if (clickResetTimer >= clickCounterResetTime)
                {
                    clickCount = 0;
                }
            }
        }
    }
}
