/*
 * Pushes inspector-set values into materials. Each MaterialUpdate pairs a material with a list of
 * MaterialPropertyValue entries. PushMaterials writes every entry onto that material and, in play
 * mode, onto a vacuum variant fetched from MaterialManager. The property type decides which stored
 * field is written and which Material call is used. The variant is looked up lazily, so the first
 * push in play mode also fetches it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One value to write. Only the field matching type is read: propVector, propFloat, propTexture,
/// keyword with attributeBool, or color. propID names the shader property for every type except
/// Keyword.
/// </summary>
[System.Serializable]
public class MaterialPropertyValue{
    [System.Serializable]
    public enum PropertyType {
        Vector, Float, Texture, Keyword, Color
    };
    public PropertyType type;
    public string propID;
    public string keyword;
    public Vector4 propVector;
    public float propFloat;
    public Texture2D propTexture;
    public bool attributeBool;
    public Color color;

}

[System.Serializable]
public class MaterialUpdate {
    /// <summary>
    /// The material edited in place; writes to a shared material affect every renderer that uses
    /// it.
    /// </summary>
    public Material sharedMaterial;
    /// <summary>
    /// Filled at runtime by RefreshVacuumMat rather than set in the inspector.
    /// </summary>
    [HideInInspector]
    public Material vacuumVariant;
    public List<MaterialPropertyValue> property = new List<MaterialPropertyValue>();

    /// <summary>
    /// Returns in edit mode or when a variant is already held. If MaterialManager reports no
    /// variant, the field stays null and the lookup repeats on the next call.
    /// </summary>
    public void RefreshVacuumMat() {
        if(!Application.isPlaying || vacuumVariant != null) {
            return;
        }
        if (MaterialManager.HasVacuumMaterial(sharedMaterial) == true)
        {
            vacuumVariant = MaterialManager.GetMaterialVariation(sharedMaterial, MaterialVariations.Vacuum);
        }
    }
}

/// <summary>
/// ExecuteInEditMode makes Unity run this component in the editor too; there RefreshVacuumMat skips
/// the variant, so only sharedMaterial changes.
/// </summary>
[ExecuteInEditMode]
public class MaterialUpdateController : MonoBehaviour {

    public List<MaterialUpdate> materialsToUpdate = new List<MaterialUpdate>();

    /// <summary>
    /// Loop cursors for the current entry and property, kept as fields.
    /// </summary>
    MaterialUpdate workingMaterialUpdate;
    MaterialPropertyValue workingMaterialProperty;

    public void PushMaterials() {
        for (int i = 0; i < materialsToUpdate.Count; i++) {
            workingMaterialUpdate = materialsToUpdate[i];
            if (workingMaterialUpdate != null) {
                for (int j = 0; j < workingMaterialUpdate.property.Count; j++) {
                    workingMaterialProperty = workingMaterialUpdate.property[j];
                    // Called once per property but returns at once after the first successful
                    // lookup; an entry with an empty property list never fetches its variant.
                    workingMaterialUpdate.RefreshVacuumMat();
                    // Null properties and entries without a sharedMaterial are skipped, so a
                    // variant is never written on its own.
                    if (workingMaterialProperty != null && workingMaterialUpdate.sharedMaterial != null) {
                        switch (workingMaterialProperty.type) {
                            case MaterialPropertyValue.PropertyType.Vector:
                                
                                workingMaterialUpdate.sharedMaterial.SetVector(workingMaterialProperty.propID, workingMaterialProperty.propVector);

                                if (workingMaterialUpdate.vacuumVariant != null) {
                                    workingMaterialUpdate.vacuumVariant.SetVector(workingMaterialProperty.propID, workingMaterialProperty.propVector);
                                }
                                break;
                            case MaterialPropertyValue.PropertyType.Float:

                                workingMaterialUpdate.sharedMaterial.SetFloat(workingMaterialProperty.propID, workingMaterialProperty.propFloat);

                                if (workingMaterialUpdate.vacuumVariant != null) {
                                    workingMaterialUpdate.vacuumVariant.SetFloat(workingMaterialProperty.propID, workingMaterialProperty.propFloat);
                                }
                                break;
                            case MaterialPropertyValue.PropertyType.Texture:

                                workingMaterialUpdate.sharedMaterial.SetTexture(workingMaterialProperty.propID, workingMaterialProperty.propTexture);

                                if (workingMaterialUpdate.vacuumVariant != null) {
                                    workingMaterialUpdate.vacuumVariant.SetTexture(workingMaterialProperty.propID, workingMaterialProperty.propTexture);
                                }
                                break;
                            case MaterialPropertyValue.PropertyType.Keyword:
                                // attributeBool decides whether the keyword is enabled or
                                // disabled, and the same choice is applied to both materials.
                                if (workingMaterialProperty.attributeBool) {
                                    workingMaterialUpdate.sharedMaterial.EnableKeyword(workingMaterialProperty.keyword);
                                }
                                else {
                                    workingMaterialUpdate.sharedMaterial.DisableKeyword(workingMaterialProperty.keyword);
                                }

                                if (workingMaterialUpdate.vacuumVariant != null) {
                                    if (workingMaterialProperty.attributeBool) {
                                        workingMaterialUpdate.vacuumVariant.EnableKeyword(workingMaterialProperty.keyword);
                                    }
                                    else {
                                        workingMaterialUpdate.vacuumVariant.DisableKeyword(workingMaterialProperty.keyword);
                                    }
                                }

                                break;
                            case MaterialPropertyValue.PropertyType.Color:
                                // Color goes through Unity's implicit Color-to-Vector4 conversion,
                                // so r, g, b and a land in x, y, z and w.
                                workingMaterialUpdate.sharedMaterial.SetVector(workingMaterialProperty.propID, workingMaterialProperty.color);

                                if (workingMaterialUpdate.vacuumVariant != null) {
                                    workingMaterialUpdate.vacuumVariant.SetVector(workingMaterialProperty.propID, workingMaterialProperty.color);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
