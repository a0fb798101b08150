/*
 * Tags a particle prefab with its type and collects its child particle systems on Awake;
 * ParticleGenerator sets IsPlaying.
 */
using UnityEngine;

public class ParticleType : MonoBehaviour {
    public enum EnumParticleType
    {
        TorchParticle = 0,
        FurnaceParticle = 1,
    }

	public EnumParticleType Type;

	public ParticleSystem[] ParticleSystems { get; protected set; }
	public bool IsPlaying { get; set; }

	void Awake ()
	{
		ParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem> ();
	}
}
