/*
 * Swaps the material on the app-button and trackpad renderers between a highlight and a normal
 * material, chosen by one boolean.
 */
using UnityEngine;

public class PauseController : MonoBehaviour {
    [SerializeField]
    Material normalMaterial;
    [SerializeField]
    Material highlightMaterial;
    [SerializeField]
    Renderer appButtonMesh;
    [SerializeField]
    Renderer trackpadMesh;

    /// <summary>
    /// Assigning sharedMaterial avoids creating a per-renderer material instance.
    /// </summary>
    public void HighlightControls( bool highlight) {
        appButtonMesh.sharedMaterial = (highlight)? highlightMaterial : normalMaterial;
        trackpadMesh.sharedMaterial = (highlight)? highlightMaterial : normalMaterial;
    }
}
