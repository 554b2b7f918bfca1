/*
 * Returns a pooled effect object to ParticlePool, either duration seconds after each enable or at
 * once when Kill is called.
 */
using System.Collections;
using UnityEngine;

public class ParticleDestroyer : MonoBehaviour
{
    public float duration;

    private void OnEnable()
    {
        Init();
    }

    void Init()
    {
        StartCoroutine(RecycleParticle());
    }

    IEnumerator RecycleParticle()
    {
        yield return new WaitForSeconds(duration);
        ParticlePool.Instance.RecycleFx(gameObject);
    }

    public void Kill()
    {
        ParticlePool.Instance.RecycleFx(gameObject);
    }
}
