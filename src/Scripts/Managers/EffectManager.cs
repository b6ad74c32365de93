using UnityEngine;

public static class EffectManager
{
    /// <summary>
    /// Plays a copy of the effect under the holder, at its place. lifeTime 0 keeps it until it is destroyed;
    /// detach leaves it in the world instead of under the holder.
    /// </summary>
    public static GameObject PlayEffect(GameObject prefab, GameObject holder, float lifeTime, bool detach)
    {
        GameObject effect = (GameObject)Object.Instantiate(prefab, holder.transform.position, holder.transform.rotation);
        if (!detach)
            effect.transform.parent = holder.transform;
        if (lifeTime > 0)
            Object.Destroy(effect, lifeTime);
        effect.GetComponent<ParticleSystem>().Play();
        return effect;
    }

    public static bool IsEffectPlaying(GameObject prefab, GameObject holder)
    {
        foreach (Transform child in holder.transform)
        {
            ParticleSystem particles = child.GetComponent<ParticleSystem>();
            if (child.gameObject.name == prefab.name + "(Clone)" && particles != null && particles.isPlaying)
                return true;
        }
        return false;
    }
}
