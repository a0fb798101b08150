/*
 * Wraps a legacy Unity Animation component for entity models. Awake finds the component among the
 * children. Play starts clips by name and reports how long they run, so callers can wait on them.
 * Subclasses supply the skin material and the meshes. The light level is also stored here: Start
 * sets it to 15 plus the sun offset, and subclasses may override SetLight and GetLight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tools;
using UnityEngine;

public abstract class ModelBase : MonoBehaviour
{
    public abstract Material Skin { get; set; }

    protected Animation _animation;
    protected byte LightLevel;

    protected virtual void Awake()
    {
        _animation = GetComponentInChildren<Animation>();
        if (_animation == null)
        {
            // The entity name comes from the nearest Entity up the hierarchy.
            Logger.Log("Model without Animation component! Entity: ", NGUITools.FindInParents<Entity>(gameObject).name);
        }
        else if (_animation["Jump"] != null)
        {
            // Jump goes on layer 2 so it takes precedence over clips on lower layers when they
            // blend.
            _animation["Jump"].layer = 2;
        }
    }

    void Start()
    {
        SetLight((byte)(15 + SunLightController.CurrentLightLevelOffset));
    }

    /// <summary>
    /// Returns the clip length divided by speed, so a 2 s clip at speed 0.5 gives 4 s. A missing
    /// clip returns 0 and only logs a warning when checkExistence is true.
    /// </summary>
    public float Play(string animatioName, float speed = 1.0f, bool checkExistence = true)
    {
        if (string.IsNullOrEmpty(animatioName))
        {
            throw new ArgumentNullException("animatioName", "Mob: " + name);
        }

        if (_animation[animatioName] == null)
        {
            if (checkExistence)
            {
                Debug.LogWarning("Animation " + animatioName + " is missing on the model of " + NGUITools.FindInParents<Entity>(gameObject).name);
            }

            return 0;
        }

        _animation[animatioName].speed = speed;
        // Rewinding first makes a clip that is already playing restart from its beginning.
        _animation.Rewind(animatioName);
        _animation.Play(animatioName);
        return _animation[animatioName].length / speed;
    }

    public bool IsPlaying(string animationName)
    {
        return _animation.IsPlaying(animationName);
    }

    /// <summary>
    /// Plays the first clip and queues the others after it; returns the total time, 3 s for clips
    /// of 1 s and 2 s.
    /// </summary>
    public float Play(IEnumerable<string> animationNames)
    {
        float animatioTime = 0;
        // An empty sequence plays nothing and returns 0.
        if (animationNames.Count() > 0)
        {
            _animation.Play(animationNames.First());
            animatioTime = _animation[animationNames.First()].length;
            foreach (string animatioName in animationNames.Skip(1))
            {
                _animation.PlayQueued(animatioName);
                animatioTime += _animation[animatioName].length;
            }
        }

        return animatioTime;
    }

    public abstract IEnumerable<Tuple<Transform, Mesh>> Mesh { get; }

    public void Stop()
    {
        _animation.Stop();
        // Rewind with no argument resets every clip to its start after the stop.
        _animation.Rewind();
    }

    public virtual void SetLight(byte lightLevel)
    {
        LightLevel = lightLevel;
    }

    public virtual byte GetLight()
    {
        return LightLevel;
    }
}
