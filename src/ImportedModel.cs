/*
 * Model built from imported renderers that all share one private material copy, so light tinting,
 * blood flashes and skins affect only this model. Light changes set the material colour directly,
 * while ShowBlood tweens a colour back toward the current light colour. It also plays a random
 * sideways tip-over on death and exposes its current meshes, baking a skinned mesh's pose when
 * there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using Assets.Scripts.Tools;

public class ImportedModel : ModelBase
{
    #region Constants

    const float MaxBloodTime = 1.0f;

    #endregion

    #region Fields

    Transform _transform;
	
	/// <summary>
	/// Позволяет отдельно настраивать трансформ мешей
	/// </summary>
	public Transform RenderersContainer;

	[HideInInspector]
	public Color BloodColorTween;
	Tweener _bloodTweener;
	Renderer[] _renderers;
	Material _modelMaterial;


    #endregion

	#region Initialization

	// ReSharper disable once RedundantOverridenMember
	protected override void Awake()
	{
		base.Awake();
		_transform = transform;
		_renderers = RenderersContainer.GetComponentsInChildren<Renderer>();
		// First throws if the container holds no renderers; the clone is shared by all of them, so
		// one colour change tints the whole model without touching the source asset.
		_modelMaterial = new Material(_renderers.First().sharedMaterial);
		for (int i = 0; i < _renderers.Length; ++i)
			_renderers[i].sharedMaterial = _modelMaterial;
	}

	#endregion

	#region Public methods

    public float PlayDie()
    {
        // Tips the model 90 degrees onto a random side over the returned 0.5 seconds, which
        // Mob.Die waits out.
        HOTween.To(transform, 0.5f,
                    new TweenParms()
                    .Prop("rotation", _transform.rotation * Quaternion.FromToRotation(Vector3.up, UnityEngine.Random.value < 0.5f ? Vector3.right : Vector3.left))
                    .Ease(EaseType.EaseInCubic));

        return 0.5f;
    }

    public override Material Skin
    {
        get
        {
            return _modelMaterial;
        }
        set
        {
            // Properties are copied into the private clone instead of assigning the given
            // material.
            _modelMaterial.CopyPropertiesFromMaterial(value);
        }
    }

    #endregion

	#region Private methods

	void SetColor(Color color)
	{
		_modelMaterial.color = color;
	}
	#endregion

	#region Public methods

	public void ShowBlood(float severity)
	{
		Color to = LightComputer.LightLevelToColor(LightLevel);
		// Severity is clamped to 0.5 to 1, so even light damage starts at least halfway to red;
		// e.g. 0.3 becomes 0.5.
		BloodColorTween = Color.Lerp(to, Color.red, Mathf.Clamp(severity, 0.5f, 1.0f));
		// Killing the old tween keeps two tweens from writing the colour at once.
		if (_bloodTweener != null)
			_bloodTweener.Kill();
		// HOTween looks the field up by name, so BloodColorTween must keep that name.
		_bloodTweener = HOTween.To(this,
		                           MaxBloodTime,
		                           new TweenParms()
		                           .Prop("BloodColorTween", to)
		                           .OnUpdate(() =>
                                {
                                    // The material colour is written only every third frame while
                                    // the tween runs, and once more when it ends.
                                    if (Time.frameCount % 3 == 0)
                                    SetColor(BloodColorTween);
                                })
		                           .OnComplete(() => SetColor(BloodColorTween)));
	}

	public override void SetLight(byte lightLevel)
	{
		if (lightLevel == LightLevel)
			return;

        SetColor(LightComputer.LightLevelToColor(lightLevel));
		base.SetLight(lightLevel);
	}

    public override IEnumerable<Tuple<Transform, Mesh>> Mesh
    {
        get
        {
            var skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null)
            {
                var mesh = new Mesh();
                // Bakes the current pose into a new Mesh on every read.
                skinnedMeshRenderer.BakeMesh(mesh);
                return new[] { new Tuple<Transform, Mesh>(skinnedMeshRenderer.transform, mesh) };
            }
            return GetComponentsInChildren<MeshFilter>().Select(mf => new Tuple<Transform, Mesh>(mf.transform, mf.sharedMesh));
        }
    }

    #endregion
}
