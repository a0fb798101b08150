/*
 * Model whose mesh is supplied at runtime through SetMesh. It keeps the mesh's original vertex
 * colours and, on each light change, rewrites them as grey scaled by the light level. The model
 * owns that mesh and destroys it when the model itself is destroyed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;

public class GeneratedModel : ModelBase
{
	#region Properties

    protected MeshFilter MeshFilter { get; set; }

    // ReSharper disable once RedundantOverridenMember
    protected override void Awake()
	{
		base.Awake();
		MeshFilter = gameObject.GetComponentInChildren<MeshFilter>();
	}
	private void OnDestroy()
	{
        if (MeshFilter != null)
            Destroy(MeshFilter.sharedMesh);
	}

	#endregion

    protected Color32[] BaseLighting { get; set; }

	#region Public methods

	public override void SetLight(byte lightLevel)
	{
	    if (MeshFilter.sharedMesh == null ||
	        MeshFilter.sharedMesh.vertexCount == 0 ||
	        LightLevel == lightLevel)
			return;

		SetLightForcibly(lightLevel);
	}

	/// <summary>
	/// SetMesh must have run first, since BaseLighting comes from it.
	/// </summary>
	protected void SetLightForcibly(byte lightLevel)
	{
		float ratio = LightComputer.LightCoef[lightLevel];
        var newLighting = new Color32[BaseLighting.Length];
        for (int i = 0; i < newLighting.Length; i++)
        {
            // Only the red channel of the base colour is used; e.g. red 200 with a ratio of 0.5
            // gives grey 100, and the byte cast drops any fraction.
            var brightness = (byte)(BaseLighting[i].r * ratio);
            newLighting[i] = new Color32(brightness, brightness, brightness, 255);
        }

        MeshFilter.sharedMesh.colors32 = newLighting;
		base.SetLight(lightLevel);
	}

	public virtual void SetMesh(Mesh mesh, params Material[] materials)
	{
		// Materials go to the renderer on the first child, which must be the one that draws the
		// mesh.
		var meshRenderer = transform.GetChild(0).GetComponent<Renderer>();
		meshRenderer.sharedMaterials = materials;
	    MeshFilter.sharedMesh = mesh;
	    BaseLighting = mesh.colors32;
	}

	public Vector3 Scale
	{
		set
		{
			MeshFilter.gameObject.transform.localScale = value;
		}
	}

    public override IEnumerable<Tuple<Transform, Mesh>> Mesh
    {
        get
        {
            return new[] { new Tuple<Transform, Mesh>(MeshFilter.transform, MeshFilter.sharedMesh) };
        }
    }

    public override Material Skin
    {
        set { }
        get { return null; }
    }
    #endregion
}
