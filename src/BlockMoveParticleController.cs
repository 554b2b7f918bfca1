/*
 * After duration seconds, detaches this object from its parent and passes fx to PlayFx with false;
 * calling Init again restarts that countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockMoveParticleController : MonoBehaviour
{
    public float duration;
    public ParticleSystem fx;

	public void Init(){
		StopAllCoroutines();

		StartCoroutine(RecycleParticle());
	}

	IEnumerator RecycleParticle(){
		yield return new WaitForSeconds(duration);

		this.transform.SetParent(null);
		ParticleSystemPlayHelper.PlayFx(fx, false);
	}
}
