/*
 * Outside play mode, copies this object's position into EagerMaster.instance.vacuuumPosition each
 * LateUpdate and sets _VacuumPosition on every wind material, so the materials follow the vacuum
 * in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VacuumShaderUpdate : MonoBehaviour {
    public Material[] windMaterials;
    private Material currentMaterial;

    private void LateUpdate()
    {
        if (!Application.isPlaying) {

            EagerMaster.instance.vacuuumPosition = transform.position;
            if (windMaterials.Length > 0)
            {
                for (int i = 0; i < windMaterials.Length; i++)
                {
                    windMaterials[i].SetVector("_VacuumPosition", EagerMaster.instance.vacuuumPosition);
                }
            }
        }
    }

    private void OnApplicationQuit()
    {
        enabled = true;
    }
}
