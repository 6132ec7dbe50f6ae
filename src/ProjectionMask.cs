/*
 * Builds one mask material per mesh renderer, on this GameObject for Standard or on its direct
 * children for Compound, using the Decal/Internal/Mask shader with four layer flags and, for
 * cutout targets, their cutoff, texture and color. The mask registers with DynamicDecals.System
 * while enabled. It rebuilds its instances on enable, on a type change, or on child changes in
 * Compound mode, while a layer change only rewrites the existing materials. ExecuteInEditMode runs
 * this in the editor too.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ProjectionMask : MonoBehaviour {
	public MaskType MaskType { 
		get { return this.type; }
		set {
			if (this.type != value) {
				this.type = value;
				InitializeInstances();
			}
		}
	}

	public bool Layer1 {
		get { return this.layers[0]; } 
		// Setting a layer pushes the new flag into every existing mask material.
		set { layers[0] = value; UpdateInstances(); } 
	}
	public bool Layer2 {
		get { return this.layers[1]; } 
		set { layers[1] = value; UpdateInstances(); } 
	}
	public bool Layer3 {
		get { return this.layers[2]; } 
		set { layers[2] = value; UpdateInstances(); } 
	}
	public bool Layer4 {
		get { return this.layers[3]; } 
		set { layers[3] = value; UpdateInstances(); } 
	}
	
	public List<MaskInstance> Instances { get { return this.instances; } }
	
	/// <summary>
	/// Not serialized; null until the first OnEnable builds it.
	/// </summary>
	private List<MaskInstance> instances;
	
	[SerializeField]
	private MaskType type;
	[SerializeField]
	private bool[] layers = new bool[4];

	private void OnEnable() {
		Register();
		InitializeInstances();
	}

	private void OnDisable() {
		Deregister();
	}

	private void OnTransformChildrenChanged() {
		if (this.type == MaskType.Compound) {
			InitializeInstances();
		}
	}

	private void Register() {
		// Unity's overloaded comparison is false for a destroyed object, so a destroyed mask is
		// skipped.
		if (this != null) {
			DynamicDecals.System.AddMask(this);
		}
	}

	private void Deregister() {
		if (this != null) {
			DynamicDecals.System.RemoveMask(this);
		}
	}

	public void InitializeInstances() {
		if (this.instances == null) {
			this.instances = new List<MaskInstance>();
		} else {
			// Old materials are destroyed before refilling, so repeated calls do not pile up
			// materials.
			TerminateInstances();
		}
		
		switch (this.type) {
		case MaskType.Standard:
			GrabRenderer(this.transform);
			break;
		case MaskType.Compound:
			GrabCompoundRenderers();
			break;
		}
	}

	public void UpdateInstances() {
		foreach (var instance in this.instances) {
			this.UpdateMaskMaterial(instance.material, instance.renderer.sharedMaterial);
		}
	}
	
	public void TerminateInstances() {
		for (int i = 0; i < this.instances.Count; ++i) {
			// Destroy is only allowed in play mode; in edit mode DestroyImmediate is used with
			// allowDestroyingAssets set.
			if (Application.isPlaying) Destroy(this.instances[i].material);
			else DestroyImmediate(this.instances[i].material, true);
		}
		this.instances.Clear();
	}

	private void GrabRenderer(Transform Transform) {
		// A transform with both renderer kinds yields two instances; the MeshRenderer path needs a
		// MeshFilter with a shared mesh.
		if (Transform.GetComponent<MeshRenderer>() != null) {
			Renderer renderer = Transform.GetComponent<MeshRenderer>();
			Material material = GenerateMaskMaterial(renderer);
			int subMeshCount = Transform.GetComponent<MeshFilter>().sharedMesh.subMeshCount;
			
			this.instances.Add( new MaskInstance(renderer, subMeshCount, material) );
		}
		if (Transform.GetComponent<SkinnedMeshRenderer>() != null) {
			SkinnedMeshRenderer renderer = Transform.GetComponent<SkinnedMeshRenderer>();
			Material material = GenerateMaskMaterial(renderer);
			int subMeshCount = renderer.sharedMesh.subMeshCount;
			
			this.instances.Add( new MaskInstance(renderer, subMeshCount, material) );
		}
	}

	private void GrabCompoundRenderers() {
		// Only direct children are visited, not deeper descendants.
		foreach (Transform child in this.transform) {
			GrabRenderer(child);
		}
	}

	private Material GenerateMaskMaterial(Renderer renderer) {
		Material baseMaterial = renderer.sharedMaterial;
		// Each renderer gets its own new material, owned here and freed in TerminateInstances.
		Material newMaterial = new Material(Shader.Find("Decal/Internal/Mask"));
		UpdateMaskMaterial(newMaterial, baseMaterial);
		return newMaterial;
	}

	private void UpdateMaskMaterial(Material MaskMaterial, Material TargetMaterial) {
		MaskMaterial.SetFloat("_Layer1", this.layers[0] ? 1 : 0);
		MaskMaterial.SetFloat("_Layer2", this.layers[1] ? 1 : 0);
		MaskMaterial.SetFloat("_Layer3", this.layers[2] ? 1 : 0);
		MaskMaterial.SetFloat("_Layer4", this.layers[3] ? 1 : 0);

		// Cutoff, texture and color are copied only when the target has _Cutoff; a null target
		// gets the layer flags alone.
		if (TargetMaterial != null && TargetMaterial.HasProperty("_Cutoff")) {
			MaskMaterial.SetFloat("_Cutoff", TargetMaterial.GetFloat("_Cutoff"));

			if (TargetMaterial.HasProperty("_MainTex")) {
				MaskMaterial.SetTexture("_MainTex", TargetMaterial.GetTexture("_MainTex"));
			}
			if (TargetMaterial.HasProperty("_Color")) {
				MaskMaterial.SetColor("_Color", TargetMaterial.GetColor("_Color"));
			}
		}
	}
}

/// <summary>
/// Pairs a renderer with its sub-mesh count and the mask material generated for it.
/// </summary>
public struct MaskInstance {
	public MaskInstance(Renderer Renderer, int SubMeshCount, Material Material) {
		renderer = Renderer;
		subMeshCount = SubMeshCount;
		material = Material;
	}

	public Renderer renderer;
	public int subMeshCount;
	public Material material;
}
