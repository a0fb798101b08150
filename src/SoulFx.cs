/*
 * Death effect. ShowSoul spawns a SoulFx at the entity's model, runs SetModel, and destroys the
 * effect after 5 s, returning that time so callers can wait on it. SetModel runs a timeline: at 0
 * s a copy of the mesh emits particles for 2 s. At 1 s ghost copies of every body part rise 2
 * units and fade out over 3 s, with particles sized to the body. At 3 s the model's skin switches
 * to the corpse shader and fades over 2 s, ending at 5 s.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Tools;
using Holoville.HOTween;
using UnityEngine;

public class SoulFx : MonoBehaviour
{
    public Material CorpseMaterial;

    public Material SoulMaterial;

    public Transform Soul;

    public ParticleSystem SoulParticles;

    public static float ShowSoul(LivingEntity entity)
    {
        var fx = Instantiate(EntityList.Instance.SoulFx, entity.Model.transform.position, Quaternion.identity) as SoulFx;
        fx.StartCoroutine(fx.SetModel(entity.Model));
        Destroy(fx.gameObject, 5.0f);

        return 5.0f;
    }

    IEnumerator SetModel(ModelBase model)
    {
        var mesh = model.Mesh;
        var meshFilter = GetComponentInChildren<MeshFilter>();
        // Needs at least one body part, because First throws on an empty sequence.
        meshFilter.sharedMesh = mesh.First().Second;

        GetComponentInChildren<ParticleEmitter>().transform.rotation = model.GetComponentInChildren<Renderer>().transform.rotation;
        GetComponentInChildren<ParticleEmitter>().emit = true;

        this.DelayedStart(() =>
        {
            GetComponentInChildren<ParticleEmitter>().emit = false;
        }, 2.0f);

        yield return new WaitForSeconds(1.0f);

        // Copies the material so fading its alpha does not change the shared asset; the copy goes
        // with the effect, 4 s later.
        SoulMaterial = new Material(SoulMaterial);
        Destroy(SoulMaterial, 4.0f);
        foreach (var bodyPart in mesh)
        {
            var soulPart = new GameObject();
            soulPart.transform.parent = Soul.transform;
            soulPart.AddComponent<MeshFilter>().sharedMesh = bodyPart.Second;
            var meshRenderer = soulPart.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = SoulMaterial;

            soulPart.transform.position = bodyPart.First.position;
            soulPart.transform.rotation = bodyPart.First.rotation;
        }

        // The true flag makes the tween relative, so Soul rises 2 units from wherever it starts.
        HOTween.To(Soul.transform, 3.0f, new TweenParms().Prop("position", new Vector3(0.0f, 2.0f, 0.0f), true).Ease(EaseType.Linear));
        HOTween.To(SoulMaterial, 3.0f, new TweenParms().Prop("color", new Color(SoulMaterial.color.r, SoulMaterial.color.g, SoulMaterial.color.b, 0.0f)).Ease(EaseType.EaseInQuad));

        // The particles are scaled and centred on the model renderer's world bounds so they cover
        // the whole body.
        SoulParticles.transform.localScale = model.GetComponentInChildren<Renderer>().bounds.size;
        SoulParticles.transform.rotation = model.transform.rotation;
        SoulParticles.transform.position = model.GetComponentInChildren<Renderer>().bounds.center;
        SoulParticles.Play();

        this.DelayedStart(() =>
        {
            SoulParticles.Stop();
        }, 2.0f);

        yield return new WaitForSeconds(2.0f);

        model.Skin.shader = CorpseMaterial.shader;
        HOTween.To(model.Skin, 2.0f, "color", new Color(model.Skin.color.r, model.Skin.color.g, model.Skin.color.b, 0.0f));

        yield return new WaitForSeconds(2.0f);
    }
}
