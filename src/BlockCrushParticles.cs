using UnityEngine;

/// <summary>
/// The burst of debris where a block or a thrown object breaks.
/// </summary>
public class BlockCrushParticles : MonoBehaviour
{
    private const int ParticleCount = 12;
    private const float LifeTime = 1f;

    public ParticleSystem Particles;

    public static BlockCrushParticles Instance { get; private set; }

    /// <summary>
    /// Shows debris of the item at the block, as bright as the light level (0..15).
    /// </summary>
    public void ShowCrashParticles(Vector3i position, Item item, float light)
    {
        if (Particles == null || item == null)
        {
            return;
        }
        var particles = (ParticleSystem)Instantiate(Particles, Vector3i.Map2UnityPosition(position), Quaternion.identity);
        float brightness = Mathf.Clamp01(light / LightComputer.MaxLight);
        particles.name = item.Name;
        particles.startColor = new Color(brightness, brightness, brightness);
        particles.Emit(ParticleCount);
        Destroy(particles.gameObject, LifeTime);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
