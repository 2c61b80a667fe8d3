using UnityEngine;

/// <summary>
/// Shows the high-detail mesh and eye glow only while grabbed.
/// </summary>
public class ObjectHeadsetLOD : ObjectBase {
public Mesh highLODHeadset;
public Mesh lowLODHeadset;
public MeshFilter hFilter;
public GameObject eyeGlow;

private bool _highLOD;
public bool highLOD {
	get{return _highLOD;}
	set{
		//set LOD if possible 
		if(highLODHeadset != null && lowLODHeadset != null && hFilter != null) {
			//then set the mesh
			if(value == true) 
				hFilter.mesh = highLODHeadset;
			else
				hFilter.mesh = lowLODHeadset;
		}
		//if possible, turn off or on the eye glow with LOD for a bit of a boost.
		if(eyeGlow != null)
			eyeGlow.SetActive(value);
		// Stored even when the meshes or filter are missing, so the getter reports the requested
		// level, not the mesh shown.
		_highLOD = value;
		}
}

protected override void Start () {
	base.Start();
	//start the headset with low LOD (off)
	highLOD = false;
}

public override void GrabInitialize() {
	base.GrabInitialize();
	highLOD = true;
}
public override void GrabRelease() {
	base.GrabRelease();
	//don't reset LOD if adding headset state
	if(!EagerHeadsetManager.instance.isAddingHeadset)
		highLOD = false;
}
public void OnRemovedHeadset() {
	highLOD = false;
}
}
