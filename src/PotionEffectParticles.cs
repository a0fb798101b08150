/*
 * Shows coloured particles on this object while the player has a potion effect. Start turns
 * emission off and subscribes to the player's add and remove events. Adding an effect starts one
 * emitting coroutine, removing it stops the coroutine, and OnDestroy unsubscribes. A second
 * instance throws in Awake.
 */
using UnityEngine;
using System.Collections;
using System;

public class PotionEffectParticles : MonoBehaviour {

	private Color _currentEffectColor;
	private bool _canBeStartedNewParticle = true;
    private static readonly System.Random Rnd = new System.Random();

	public static PotionEffectParticles Instance { get; private set; }
	
	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			throw new InvalidOperationException("Duplicate PotionEffectParticles");
		}
	}

	// Use this for initialization
	void Start () {
		var particle = gameObject.GetComponent<ParticleSystem>();
        particle.enableEmission = false;
		Player.Instance.NotifyRemovePotionEffect += DisablePotionEffect;
		Player.Instance.NotifyAddPotionEffect += EnablePotionEffect;
	}

	void OnDestroy()
	{
		Instance = null;
		if (Player.Instance != null)
		{
			Player.Instance.NotifyRemovePotionEffect -= DisablePotionEffect;
			Player.Instance.NotifyAddPotionEffect -= EnablePotionEffect;
		}
	}

	public void EnablePotionEffect(Potion potion){

		// The colour updates even while a coroutine runs, and the coroutine reads it on each pass.
		if(_currentEffectColor != potion.Color){
			_currentEffectColor = potion.Color;
		}

		// The flag keeps a second coroutine from starting while one runs.
		if(!_canBeStartedNewParticle){
			return;
		}
		_canBeStartedNewParticle = false;
		StartCoroutine(ShowPotionParticles());

	}

	public void DisablePotionEffect(){
		ResetStartParticle ();
	}

	public IEnumerator ShowPotionParticles()
	{
		// Runs until DisablePotionEffect sets the flag again and stops it.
		while (!_canBeStartedNewParticle)
		{
			// Light divided by 15 scales the colour: a light of 6 gives 0.4 of the potion colour.
			var particlesLight = Player.Instance.Model.GetLight() / 15f;
		    var particle = Instance.gameObject.GetComponent<ParticleSystem>();
            particle.enableEmission = true;
			particle.startColor = new Color(particlesLight * _currentEffectColor.r,
				particlesLight * _currentEffectColor.g,
				particlesLight * _currentEffectColor.b);
			particle.Emit(1);
			yield return new WaitForSeconds(0.2f);
			particle.Emit(1);
			yield return new WaitForSeconds(0.2f);
			particle.Emit(1);
			yield return new WaitForSeconds(0.2f);
			particle.Emit(1);
            // Each pass emits four particles 0.2 s apart, then pauses a random 0 to 2 s.
            yield return new WaitForSeconds((float)(Rnd.NextDouble() * 2d));
		}	
	}

	private void ResetStartParticle(){
		_canBeStartedNewParticle = true;
		StopAllCoroutines();
		var particle = Instance.gameObject.GetComponent<ParticleSystem>();
		particle.enableEmission = false;
	}
}
