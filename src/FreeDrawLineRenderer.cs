using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One stroke, stored in its surface's local space so it follows that surface when it moves.
/// </summary>
public class FreeDrawLineRenderer : MonoBehaviour
{
	//Over half of this script is to allow us to move the trail without it behaving strangely

    //We need a list so that we can use delete the positions as they fall behind
    public int id { get; private set; }
    private List<Vector3> localLineRendererPoints;
    private Vector3[] worldLineRendererPoints;
    private LineRenderer mLineRenderer;

    private Transform strokeParent;

    /// <summary>
    /// Static, so ids stay unique across every stroke in the session; FreeDrawStylus uses them to
    /// mark strokes for undrawing.
    /// </summary>
    private static int idCounter = 0;

    //Compares the hitobjects location to see if a recalculation of points is required
    private Vector3 oldParentPos;
    private Quaternion oldParentRot;

    /// <summary>
    /// Must run before AddPoint or Update, because both use the list, renderer and parent set here.
    /// </summary>
    public void Initialize(float widthIn, Color colorIn, Material matIn, Transform parentIn)
    {
        localLineRendererPoints = new List<Vector3>();
        mLineRenderer = gameObject.AddComponent<LineRenderer>();
        mLineRenderer.SetColors(colorIn, colorIn);
        mLineRenderer.SetWidth(widthIn, widthIn);
        mLineRenderer.material = matIn;

        strokeParent = parentIn;

        // Post-increment: the first stroke gets id 0.
        id = idCounter++;
    }

    // Update is called once per frame
    void Update()
    {
        //Check to see if the parent has moved, in which case we need to refresh the points
        if (strokeParent != null)
        {
            // Rebuilding world points only on movement avoids per-frame array work for still
            // surfaces.
            if (oldParentPos != strokeParent.position || oldParentRot != strokeParent.rotation)
            {
                recalculatePoints();

                strokeParent.hasChanged = false;
            }

            oldParentPos = strokeParent.position;
            oldParentRot = strokeParent.rotation;
        }
    }

    /// <summary>
    /// Refreshes the coordinates of the local points and vertices
    /// </summary>
    public void AddPoint(Vector3 worldSpacePoint)
    {
        //CONNECTION RENDERER: Add a point to the list
        Vector3 POSITIONLOCAL = strokeParent.InverseTransformPoint(worldSpacePoint);
        localLineRendererPoints.Add(POSITIONLOCAL);

        //Detect the change in number of line renderer points
        refreshPointCount();
        recalculatePoints();
    }

    private void refreshPointCount()
    {
        // Vertex count must match before SetPositions, or extra stale vertices would draw.
        mLineRenderer.SetVertexCount(localLineRendererPoints.Count);

        worldLineRendererPoints = new Vector3[localLineRendererPoints.Count];
    }

    /// <summary>
    /// Converts local points back to world space using the parent's current transform.
    /// </summary>
    private void recalculatePoints()
    {
        worldLineRendererPoints = new Vector3[localLineRendererPoints.Count];

        for(int i = 0; i < worldLineRendererPoints.Length; i++)
        {
            worldLineRendererPoints[i] = strokeParent.TransformPoint(localLineRendererPoints[i]);
        }

        mLineRenderer.SetPositions(worldLineRendererPoints);
    }

    /// <summary>
    /// Replaces the live parent with a frozen copy under copyParent, so the stroke stops following
    /// the original surface.
    /// </summary>
    public void CacheParentTransform(Transform copyParent)
    {
        Transform cachedParentTransform = new GameObject("Cached " + strokeParent.name + " Transform copy").transform;

        //Copy the pos, scale, and rot
        cachedParentTransform.parent = strokeParent.parent;
        cachedParentTransform.position = strokeParent.position;
        cachedParentTransform.rotation = strokeParent.rotation;
        cachedParentTransform.localScale = strokeParent.localScale;

        cachedParentTransform.parent = copyParent;

        strokeParent = cachedParentTransform;
    }

    /// <summary>
    /// Removes points from the drawing based on
    /// a provided detach speed.
    /// Returns true if the trail has been completely detached.
    /// </summary>
    public bool TickUndrawTrail(float deltaTime, float trailUndrawSpeed)
    {
        //Calculate the amount of distance we can travel across our end points in this tick
        float movementDist = trailUndrawSpeed * deltaTime;
        // Eats the stroke from its start: whole segments shorter than the budget are removed, then
        // the first point slides along the next one.
        while (movementDist > 0)
        {
            //If there are no points, end the function
            if (localLineRendererPoints.Count < 2)
            {
                // With fewer than two points nothing is visible, so the trail counts as fully
                // undrawn.
                return true;
            }

            //Get our two end points
            Vector3 pointA = localLineRendererPoints[0];

            Vector3 pointB = localLineRendererPoints[1];

            //Calculate the distance we must travel across them
            float moveCost = Vector3.Distance(pointA, pointB);

            //See if we have enough energy remaining to remove the first element
            if (moveCost < movementDist)
            {
                //Remove that point on our list
                localLineRendererPoints.RemoveAt(0);

                //Remove the cost of that move from out movement dist
                movementDist -= moveCost;
            }
            else
            {
                //Otherwise, move point a towards point b by the amount of the remaining movement cost
                //This element should not be removed, and loop should exit next iteration
                localLineRendererPoints[0] = pointB + (pointA - pointB).normalized * movementDist;

                movementDist = 0;
            }
        }

        refreshPointCount();

        recalculatePoints();

        return false;
    }

    public Vector3 GetLastPoint()
    {
        // Throws if called before any point is added; the stylus always adds a point right after
        // Initialize.
        return worldLineRendererPoints[worldLineRendererPoints.Length - 1];
    }
}
