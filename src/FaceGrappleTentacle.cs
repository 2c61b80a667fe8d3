/*
 * Draws a tentacle as a straight LineRenderer from this object toward a target, reaching only the
 * fraction of the way given by progressT.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class FaceGrappleTentacle : MonoBehaviour
{
    private LineRenderer mLineRenderer;

    [SerializeField]
    private int tentaclePointResolution = 12;

    private void Awake()
    {
        mLineRenderer = GetComponent<LineRenderer>();
    }
    private void generatePhysicsJoints()
    {
    }

    public void UpdateTentaclePositions(Vector3 targetPosition, float progressT)
    {



        mLineRenderer.SetVertexCount(tentaclePointResolution);
        for (int i=0;i<tentaclePointResolution;i++)
        {
            // Point i sits at progressT times its share of the line; with 12 points and progressT
            // 0.5, the last point lands halfway.
            float time = progressT * ((float)i / (tentaclePointResolution - 1));
            Vector3 subPosition = Vector3.Lerp(transform.position, targetPosition, time);
            mLineRenderer.SetPosition(i, subPosition);
        }
    }
}
