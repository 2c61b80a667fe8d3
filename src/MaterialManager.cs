/*
 * Keeps one scene-wide registry that pairs each material with a variant whose VACUUM shader
 * keyword is on, plus the reverse pairing, and returns a ghost, static or vacuum material on
 * request. Awake stores the single instance and registers DefaultVacMat, so every static method
 * needs an Awake to have run first. The toggle methods flip shader keywords on the shared material
 * of every MeshRenderer in the scene.
 */
using UnityEngine;
using System.Collections.Generic;

 

/// <summary>
/// Attach to a scene object to make a list of graphics you can use across the scene
/// </summary>
public class MaterialManager : MonoBehaviour {
 

    public Material GhostedMat;
    public Material DefaultVacMat;

    /// <summary>
    /// Maps a source material to its vacuum variant; a material that already has VACUUM enabled
    /// maps to itself.
    /// </summary>
    private Dictionary<Material, Material> toVacuumVars;
    private Dictionary<Material, Material> fromVaccuumVars;

    static MaterialManager instance;



    public static bool HasVacuumMaterial(Material staticMaterial)
    {

        if (staticMaterial != null)
        {
            return instance.toVacuumVars.ContainsKey(staticMaterial);
        }

        return false;

    }

    /// <summary>
    /// A null material falls back to DefaultVacMat, which Awake has already registered. Any
    /// unregistered material is registered before the switch, even when only the ghost or static
    /// result is asked for. Example: a new material M with VACUUM off, asked for Vacuum, gets a
    /// copy with VACUUM on; the copy is stored under M and returned.
    /// </summary>
    public static Material GetMaterialVariation(Material staticMaterial, MaterialVariations variation)
    {
         

        if (staticMaterial == null)
        {
            staticMaterial = instance.DefaultVacMat;
        }
           

        if (!instance.toVacuumVars.ContainsKey(staticMaterial))
        {
            AddVacuumVar(staticMaterial);
        }

        switch (variation)
        {
            case MaterialVariations.Ghost:
                return instance.GhostedMat;

            case MaterialVariations.Static:
                return staticMaterial;

            case MaterialVariations.Vacuum:
                return instance.toVacuumVars[staticMaterial];

            default:
                Debug.LogError("Material Manager: Invalid material variation!");
                return null;
        }

    }


    private static void AddVacuumVar(Material staticMaterial)
    {

        bool alreadyVaccuumVariation = staticMaterial.IsKeywordEnabled("VACUUM");

        //You're not allowed to modify the base material in dev/play mode. Use a copy material.
        Material vaccuumVariation = staticMaterial;
        if(!alreadyVaccuumVariation)
        {
            // The copy carries the keyword, so the source material stays unchanged, and later
            // requests reuse the stored copy.
            vaccuumVariation = new Material(staticMaterial);
            vaccuumVariation.EnableKeyword("VACUUM");
        }

        

        if (!instance.toVacuumVars.ContainsKey(staticMaterial))
        {
            instance.toVacuumVars.Add(staticMaterial, vaccuumVariation);

        }


        if (!instance.fromVaccuumVars.ContainsKey(vaccuumVariation))
        {
            instance.fromVaccuumVars.Add(vaccuumVariation, staticMaterial);
        }

    }

	// Use this for initialization
	void Awake () 
    {
        instance = this;

        toVacuumVars = new Dictionary<Material, Material>();
        fromVaccuumVars = new Dictionary<Material, Material>();

        AddVacuumVar(DefaultVacMat);

    }



    //Material toggling:


    bool unlitOn;
    bool aliasingOn;
    bool reflOn;
    bool vacuumOn;

    public void ToggleUnlit()
    {
        unlitOn = !unlitOn;

        ToggleShaderFeature("UNLIT", unlitOn);
    }


    public void ToggleAliasing()
    {
        aliasingOn = !aliasingOn;

        ToggleShaderFeature("ALIAS", aliasingOn);
    }

    public void ToggleReflection()
    {
        reflOn = !reflOn;

        ToggleShaderFeature("USE_REFLECTION", reflOn);

    }

    public void ToggleVacuum()
    {
        vacuumOn = !vacuumOn;

        ToggleShaderFeature("VACUUM", vacuumOn);
    }

    void ToggleShaderFeature(string feature, bool turnOn)
    {
        MeshRenderer[] renderers = FindObjectsOfType<MeshRenderer>();
        foreach (MeshRenderer r in renderers)
        {
            if (turnOn)
            {
                // Keywords are set on sharedMaterial, so the change reaches every renderer sharing
                // that material. The flags start false, so the first toggle enables the keyword.
                r.sharedMaterial.EnableKeyword(feature);
            }
            else
            {
                r.sharedMaterial.DisableKeyword(feature);
            }
        }
    }

}
