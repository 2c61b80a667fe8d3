/*
 * Drives one floating label for a consumable: a text panel plus a triangular stem whose end point
 * is passed to its material. Awake builds the stem mesh and gives the stem its own material copy
 * and cached property IDs, so the setters below depend on it having run. SetLabelStatus chooses
 * which child objects show and what text appears. It also records the status that
 * UpdateLabelColors reads to pick a colour for the current touch, so a status change should come
 * before the colour update.
 */
using UnityEngine;

public class VacLabel : MonoBehaviour {

    [HideInInspector]
    public VVRConsumable consumable;
    [HideInInspector]
    public Collider col;

    public bool tastiest;

    public Vector2 labelSize;

    public GameObject labelBack;
    public TextMesh labelText;
    public GameObject labelTextGO;
    public GameObject upGO;
    public GameObject downGO;
    public GameObject unconsumableGO;

    public Material LabelMat;
    public Color upColor;
    public Color downColor;
    public Color neutralUpColor;
    public Color neutralDownColor;
    public Color unconsumableColor;

    public LineRenderer lineRenderer;
    public MeshFilter stemMeshFilter;
    public MeshRenderer stemMeshRenderer;

    Material stemMeshMat;

    private int stemPointPosId;
    private int colId;


    void Awake()
    {
        CreateLabelStemMesh();

        // A per-label copy keeps the stem's colour and end point from changing other labels that
        // share the original material.
        stemMeshMat = new Material(stemMeshRenderer.sharedMaterial);
        stemMeshRenderer.sharedMaterial = stemMeshMat;
       


        stemPointPosId = Shader.PropertyToID("_LabelStemPointPos");
        colId = Shader.PropertyToID("_Color");
    }

    void CreateLabelStemMesh()
    {

        Mesh labelStemMesh = new Mesh();

        Vector3[] verts = new Vector3[3];
        Vector2[] uvs = new Vector2[3];
        int[] tris = new int[3];

        //top corner
        verts[0] = new Vector3(0, labelSize.y * 0.5f, 0);
        uvs[0] = new Vector2(0, 1);

        //bottom corner
        verts[1] = new Vector3(0, -(labelSize.y * 0.5f), 0);
        uvs[1] = new Vector2(0, 0);

        //mouth corner:
        verts[2] = new Vector3(0, 0, 0);
        uvs[2] = new Vector2(1, 0);

        tris[0] = 0;
        tris[1] = 2;
        tris[2] = 1;

        labelStemMesh.vertices = verts;
        labelStemMesh.triangles = tris;
        labelStemMesh.uv = uvs;

        // All three vertices lie on one line, so the bounds are set by hand to a 5-unit cube
        // around the origin instead of the zero-width box they would give.
        labelStemMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 5);

        stemMeshFilter.sharedMesh = labelStemMesh;
    }

    public void SetStemEndPoint(Vector3 worldEndPoint)
    {
        if (stemMeshMat != null)
        {
            // The end point is converted into this label's local space, which the stem vertices
            // use. Before Awake creates the copy, the call does nothing.
            stemMeshMat.SetVector(stemPointPosId, transform.InverseTransformPoint(worldEndPoint));
        }
    }

    public void SetColor(Color color)
    {

        // LabelMat is set directly, not copied, so every renderer using that material changes
        // colour.
        LabelMat.SetColor(colId, color);
        
        if(stemMeshMat != null)
        {
            // Multiplying a colour by a float scales all four channels, alpha included: (1, 0.5,
            // 0, 1) becomes (0.65, 0.325, 0, 0.65).
            stemMeshMat.SetColor(colId, (color * 0.65f));
        }

        
    }


    public void SetLabelStatus(labelStatus newStatus)
    {
        switch (newStatus)
        {
            case labelStatus.unconsumable:
                unconsumableGO.SetActive(true);
                labelTextGO.SetActive(false);

                downGO.SetActive(false);
                upGO.SetActive(false);
                break;
            case labelStatus.unconsumableDenied:
                unconsumableGO.SetActive(true);
                labelTextGO.SetActive(false);

                downGO.SetActive(false);
                upGO.SetActive(false);
                break;
            case labelStatus.insufficient:
                labelText.text = "INSUFFICIENT";
                // The insufficient text uses a narrower x scale than the value text, 0.006 against
                // 0.007.
                labelText.transform.localScale = insufficientTextScale;
                

                unconsumableGO.SetActive(false);
                labelTextGO.SetActive(true);

                downGO.SetActive(false);
                upGO.SetActive(false);
                break;
            // transferring, like any unlisted value, leaves all visuals unchanged but is still
            // recorded as the current status below.
            case labelStatus.transferring:
                break;
            case labelStatus.fillOrConsume:
                // Both values are rounded to whole numbers: 12.4 current and 50.6 total read 12/51
                // TB.
                roundedValue1 = Mathf.Round(consumable.currentVacuumValueCapped);
                roundedValue2 = Mathf.Round(consumable.totalVacuumValue);
                labelText.text = roundedValue1 + "/" + roundedValue2 + " TB";
                labelText.transform.localScale = defaultTextScale;

                unconsumableGO.SetActive(false);
                labelTextGO.SetActive(true);

                // fillOrConsume shows both arrows, consumeValue only the down one and fillValue
                // only the up one.
                downGO.SetActive(true);
                upGO.SetActive(true);
                break;
            case labelStatus.consumeValue:
                roundedValue1 = Mathf.Round(consumable.currentVacuumValueCapped);
                roundedValue2 = Mathf.Round(consumable.totalVacuumValue);
                labelText.text = roundedValue1 + "/" + roundedValue2 + " TB";
                labelText.transform.localScale = defaultTextScale;

                unconsumableGO.SetActive(false);
                labelTextGO.SetActive(true);

                downGO.SetActive(true);
                upGO.SetActive(false);
                break;
            case labelStatus.fillValue:
                roundedValue1 = Mathf.Round(consumable.currentVacuumValueCapped);
                roundedValue2 = Mathf.Round(consumable.totalVacuumValue);
                labelText.text = roundedValue1 + "/" + roundedValue2 + " TB";
                labelText.transform.localScale = defaultTextScale;

                unconsumableGO.SetActive(false);
                labelTextGO.SetActive(true);

                downGO.SetActive(false);
                upGO.SetActive(true);
                break;
            default:
                break;
        }

        currentLabelStatus = newStatus;
    }

    public labelStatus currentLabelStatus;

    float roundedValue1;
    float roundedValue2;

    Vector3 defaultTextScale = new Vector3(0.007f, 0.007f, 0.007f);
    Vector3 insufficientTextScale = new Vector3(0.006f, 0.007f, 0.007f);

    public void UpdateLabelColors(EagerTouch.touchStatus newTouchStatus, bool force = false)
    {
        // Returns early when the touch status has not changed since the last call. After a status
        // change under the same touch, force is needed.
        if (workingTouchStatus == newTouchStatus && !force)
        {
            return;
        }

        switch (newTouchStatus)
        {
            // With no touch, only fillValue and consumeValue get neutral colours; fillOrConsume
            // and every other status take unconsumableColor.
            case EagerTouch.touchStatus.noTouch:
                if (currentLabelStatus == labelStatus.fillValue)
                {
                    SetColor(neutralUpColor);
                }
                else if (currentLabelStatus == labelStatus.consumeValue)
                {
                    SetColor(neutralDownColor);
                }
                else
                {
                    SetColor(unconsumableColor);
                }
                break;
            // For a top touch, fill-capable statuses get upColor and a consume-only label stays
            // neutral down.
            case EagerTouch.touchStatus.touchTop:
                if (currentLabelStatus == labelStatus.fillValue || currentLabelStatus == labelStatus.fillOrConsume)
                {
                    SetColor(upColor);
                }
                else if (currentLabelStatus == labelStatus.consumeValue)
                {
                    SetColor(neutralDownColor);
                }
                else
                {
                    SetColor(unconsumableColor);
                }
                break;
            // A bottom touch mirrors the top: consume-capable statuses get downColor and a
            // fill-only label stays neutral up.
            case EagerTouch.touchStatus.touchBottom:
                if (currentLabelStatus == labelStatus.fillValue)
                {
                    SetColor(neutralUpColor);
                }
                else if (currentLabelStatus == labelStatus.consumeValue || currentLabelStatus == labelStatus.fillOrConsume)
                {
                    SetColor(downColor);
                }
                else
                {
                    SetColor(unconsumableColor);
                }
                break;
            default:
                break;
        }

        workingTouchStatus = newTouchStatus;
    }

    EagerTouch.touchStatus workingTouchStatus;

    public enum labelStatus
    {
        unconsumable,
        unconsumableDenied,
        insufficient,
        transferring,
        fillOrConsume,
        consumeValue,
        fillValue
    }
}
