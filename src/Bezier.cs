using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(LineRenderer))]
public class Bezier : MonoBehaviour
{
    // The positions to affect
    public GameObject _startPosition;
    [HideInInspector]
    public Vector3 endPosition;

    // The tangents to affect 
    private GameObject[] points;
    public GameObject[] ropeObjects;
    private RaycastHit hitInfo;
    [HideInInspector]
    public Vector3 hitPoint;
    [HideInInspector]
    public Vector3 endTangent;
    private Vector3 rayDirection;
    [HideInInspector]
    public LineRenderer line;
    private float s;
    [HideInInspector]
    public float ropeLength;

    public bool useLineRenderer = false;
    private GameObject pointsParent;
    public GameObject lineTip;
    private float currentLineWidth;

    #region parameters

    // the space between points for the curve when in the air
    private float spacing = .05f;

    // the amount of points for the behzier
    [Range(2, 100)]
    public int _numberOfPoints = 60;

    // lin speed to adjust the width of the line
    public float lineWidthSpeed = 1.5f;

    // scale multiplier for points
    public float scaleMultiplier = 1.0f;
    private float currentScaleMultiplier = 1.0f;

    // calculate the points of each point in the curve
    private Vector3 p = Vector3.zero;

    // list of vector3roni
    public List<float> pointDistList = new List<float>();
    public List<Vector3> pointList = new List<Vector3>();

    // the width of the line
    public float lineWidth = 0.02f;

    // activates line if off/on
    private bool lineState = true;

    #endregion parameters

    #region MonoBehaviors

    void Awake()
    {
        InitializeLine();
        // Points are sized to _numberOfPoints here. Changing that value later desyncs the scale
        // loop and the curve writes.
        SpawnPoints(_numberOfPoints);
    }

    void Start()
    {
    }

    void Update()
    {
        // activate line
        if (useLineRenderer && !line.enabled)
        {
            // Enabling the line respawns the points. With useLineRenderer on, they are empty
            // objects, not rope pieces.
            SpawnPoints(_numberOfPoints);
            line.enabled = true;
        }
        // deactivate line
        else if (!useLineRenderer && line.enabled)
        {
            line.enabled = false;
        }

        // scale the points
        if (scaleMultiplier != currentScaleMultiplier)
        {
            currentScaleMultiplier = scaleMultiplier;
            for (int i = 0; i < _numberOfPoints; i++)
            {
                points[i].transform.localScale = new Vector3(1, 1, 1) * currentScaleMultiplier;
            }
        }

        // update line width
        if (!lineState)
        {
            // Eases toward the target width by lineWidthSpeed·deltaTime per frame, about 2.5% at
            // 60 fps with the default 1.5. The end width is scaled by the reticle constant.
            currentLineWidth = Mathf.Lerp(currentLineWidth, 0f, lineWidthSpeed * Time.deltaTime);
            line.SetWidth(currentLineWidth, currentLineWidth * CursorReticle.instance.scaleConstant);
        }
        else
        {

            currentLineWidth = Mathf.Lerp(currentLineWidth, lineWidth, lineWidthSpeed * Time.deltaTime);
            line.SetWidth(currentLineWidth, currentLineWidth * CursorReticle.instance.scaleConstant);
        }
    }
    #endregion MonoBehaviors

    /// <summary>
    /// Spawns the points on the line as game objects that are parented to a parent game object
    /// </summary>
    /// <param name="numberOfPoints"></param>
    private void SpawnPoints(int numberOfPoints)
    {
        // Destroy old points
        if (points != null)
        {
            foreach (GameObject p in points)
            {
                Destroy(p);
            }
        }
        // assigns points
        points = new GameObject[numberOfPoints];
        pointsParent = new GameObject();
        pointsParent.name = "PointsParent";

        SceneManager.MoveGameObjectToScene(pointsParent, SceneManager.GetSceneByName("VVR_ROOT"));

        // assigns each point in points their own game object
        for (int i = 0; i < numberOfPoints; i++)
        {
            // Always true here, because the array was just allocated.
            if (points[i] == null)
            {
                if (ropeObjects.Length > 0 && !useLineRenderer) {
                    points[i] = Instantiate(ropeObjects[Random.Range(0, ropeObjects.Length)]);
                } else {
                    points[i] = new GameObject();
                }

                points[i].name = "Point" + (i + 1);
                points[i].transform.SetParent(pointsParent.transform);
            }
        }
    }

    /// <summary>
    /// Initialize the line components
    /// </summary>
    private void InitializeLine()
    {
        line = gameObject.GetComponent<LineRenderer>();
        line.SetWidth(lineWidth, lineWidth);
        line.SetVertexCount(_numberOfPoints);
        lineTip.SetActive(false);

        for (int i = 0; i < _numberOfPoints; i++)
        {
            line.SetPosition(i, Vector3.zero);
        }
    }

    /// <summary>
    /// Draw a cubic Hermite curve, thereby the basis functions will be interpolated too.
    /// </summary>
    /// <param name="startPosition"></param>
    /// <param name="endPosition"></param>
    /// <param name="startTangent"></param>
    /// <param name="endTangent"></param>
    /// <param name="steps"></param>
    private void DrawHermiteCurve(Vector3 startPosition, Vector3 endPosition, Vector3 startTangent, Vector3 endTangent, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            s = (float)i / (float)steps;
            // Cubic Hermite basis functions. s runs from 0 to (steps−1)/steps, so the end position
            // itself is never placed. points needs at least steps entries.
            float h1 = 2 * Mathf.Pow(s, 3) - 3 * Mathf.Pow(s, 2) + 1;
            float h2 = -2 * Mathf.Pow(s, 3) + 3 * Mathf.Pow(s, 2);
            float h3 = Mathf.Pow(s, 3) - 2 * Mathf.Pow(s, 2) + s;
            float h4 = Mathf.Pow(s, 3) - Mathf.Pow(s, 2);
            Vector3 p = h1 * startPosition + h2 * endPosition + h3 * startTangent + h4 * endTangent;

            points[i].transform.position = p;
        }
    }

    /// <summary>
    /// Drawes the cubic bezier and assigns the points to each point that will be used to make the rope when it appears
    /// </summary>
    /// <param name="startPosition"></param>
    /// <param name="endTangent"></param>
    /// <param name="endPosition"></param>
    /// <param name="steps"></param>
    public void DrawBezier(Vector3 startPosition, Vector3 endTangent, Vector3 endPosition, int steps)
    {
        // sets the amount of positions in the rope to whats needed
        line.SetVertexCount(steps + 1);

        // resets teh list position and rope length
        ropeLength = 0f;
        // ropeLength was just zeroed, so spacing starts at 0 and the first rope point sits at the
        // curve's start.
        spacing = ropeLength / steps;
        pointList.Clear();
        pointDistList.Clear();

        // calculates position
        for (int i = 0; i < steps; i++)
        {
            s = (float)i / (float)steps;

            // Invoke the bezier function
            Vector3 before = p;
            // Quadratic Bezier with endTangent as the single control point. Its velocity at s = 0
            // points from startPosition toward endTangent.
            p = Mathf.Pow(1 - s, 2) * startPosition + 2 * s * (1 - s) * endTangent + Mathf.Pow(s, 2) * endPosition;

            float tempF = 0f;
            if (i > 0)
            {
                tempF = Vector3.Distance(p, before);
                ropeLength += tempF;
                pointList.Add(p);
                pointDistList.Add(ropeLength);
            }
            else
            {
                // At s = 0, p equals startPosition, so this adds 0 and the first cumulative
                // distance is 0.
                tempF = Vector3.Distance(startPosition, p);
                ropeLength += tempF;
                pointList.Add(p);
                pointDistList.Add(0f);
            }

            line.SetPosition(i, p);
        }

        // sets final position
        line.SetPosition(steps, endPosition);

        // Assigns each point
        for (int i = 0; i < steps; i++)
        {
            // Places points at equal arc-length steps of ropeLength/steps. The length only covers
            // samples up to s = (steps−1)/steps. points must hold at least steps entries.
            points[i].transform.position = pointAlongCurveAt(spacing);
            spacing += ropeLength / steps;
        }
    }


    /// <summary>
    /// This is  a mess, and ideally would be done all at once, but that 
    /// requires more time than I care to allot to this, so it'll have to do
    /// for now.
    /// </summary>
    private Vector3 pointAlongCurveAt(float distanceIn)
    {
        Vector3 resultP = Vector3.zero;

        // Returns Vector3.zero when distanceIn is not below the last cumulative distance, or when
        // there are fewer than two samples.
        for (int i = 1; i < pointDistList.Count; i++)
        {
            if (pointDistList[i] > distanceIn)
            {
                resultP = pointList[i - 1];
                // Linear blend inside the bracketing segment. With cumulative distances 1.0 and
                // 1.5 and distanceIn 1.2, the ratio is 0.4.
                float differenceRatio = (distanceIn - pointDistList[i - 1]) / (pointDistList[i] - pointDistList[i - 1]);
                resultP += (pointList[i] - pointList[i - 1]) * differenceRatio;
                break;
            }
        }

        return resultP;
    }
    #region Utilities

    /// <summary>
    /// Sets the material of the line
    /// </summary>
    /// <param name="mat"></param>
    public void SetMaterial(Material mat)
    {
        line.sharedMaterial = mat;
    }

    /// <summary>
    /// Returns the current material
    /// </summary>
    /// <returns></returns>
    public Material GetCurrentMaterial()
    {
        return line.sharedMaterial;
    }
    #endregion Utilities

    #region Toggleables

    public bool activeLine
    {
        get
        {
            return lineState;
        }
        set
        {
            ToggleLine(value);
            lineState = value;
        }
    }

    /// <summary>
    /// Toggles regular render on and off
    /// </summary>
    public void ToggleLine(bool flag)
    {
        lineState = flag;
        // Hides the parent of the current points. Parents from earlier SpawnPoints calls are not
        // toggled.
        points[0].transform.parent.gameObject.SetActive(flag);
        lineTip.SetActive(flag);
    }
    #endregion Toggleables
    void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(hitPoint, endTangent);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(_startPosition.transform.position, endPosition);

            Gizmos.color = Color.green;
            Gizmos.DrawLine(_startPosition.transform.position, endTangent);

            Gizmos.color = Color.blue;

            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(_startPosition.transform.position, 0.5f);
        }
    }

    private void PlaceOnCurve()
    {
    }
}
