/*
 * Advances a particle system by unscaled time every frame, so it keeps playing while
 * Time.timeScale is zero.
 */
using UnityEngine;

public class RealTimeFxSimulator : MonoBehaviour {

	public ParticleSystem fx;

	void Start()
	{
		if (!fx)
		{
			fx=this.GetComponent<ParticleSystem>();
		}
	}

	void Update()
	{
		if (fx)
		{
			fx.Simulate(Time.unscaledDeltaTime,true,false);
		}
	}
}
