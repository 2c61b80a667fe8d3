// Stand-in for the Google VR SDK's GvrArmModel: the controller's wrist and pointer pose, set by the host. The pose
// is one shared state, so it survives the arm model object (made hidden on first use when none exists).
using UnityEngine;

public class GvrArmModel : MonoBehaviour
{
    static GvrArmModel instance;
    static Vector3 wristPos, pointerPos;
    static Quaternion wristRot = Quaternion.identity, pointerRot = Quaternion.identity;

    public static GvrArmModel Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GvrArmModel>();
                if (instance == null)
                {
                    GameObject go = new GameObject("GvrArmModel");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<GvrArmModel>();
                }
            }
            return instance;
        }
    }

    public Vector3 wristPosition { get { return wristPos; } set { wristPos = value; } }
    public Quaternion wristRotation { get { return wristRot; } set { wristRot = value; } }
    public Vector3 pointerPosition { get { return pointerPos; } set { pointerPos = value; } }
    public Quaternion pointerRotation { get { return pointerRot; } set { pointerRot = value; } }

    internal static void ResetPose()
    {
        wristPos = pointerPos = Vector3.zero;
        wristRot = pointerRot = Quaternion.identity;
    }

    void Awake() { if (instance == null) instance = this; }
}
