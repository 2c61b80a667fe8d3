/*
 * Follows the controller's wrist pose from GvrArmModel and casts a ray forward up to castDistance.
 * The cursor goes to the hit point, or to the end of the ray if nothing is hit. A PreloadButton
 * under the ray is clicked on the frame the controller's click button goes down.
 */
using UnityEngine;

public class PreloadPointer : MonoBehaviour
{

    [SerializeField]
    private Transform cursor;
    [SerializeField]
    private float castDistance = 10;

    private void Update()
    {
        transform.localRotation = GvrArmModel.Instance.wristRotation;
        transform.localPosition = GvrArmModel.Instance.wristPosition;

        Vector3 hitPos = Vector3.zero;
        PreloadButton btn = castForPreloadButton(out hitPos);
        cursor.transform.position = hitPos;

        if (btn != null)
        {
            if (GvrController.ClickButtonDown)
            {
                btn.Click();
            }
        }
    }

    PreloadButton castForPreloadButton(out Vector3 hitPos)
    {
        RaycastHit hitInfo;
        if (Physics.Raycast(transform.position, transform.forward, out hitInfo, castDistance))
        {
            hitPos = hitInfo.point;
            // Hitting an object without a PreloadButton still moves the cursor but returns null,
            // so nothing is clicked.
            return hitInfo.transform.GetComponent<PreloadButton>();
        }

        hitPos = transform.position + transform.forward * castDistance;
        return null;

    }

}
