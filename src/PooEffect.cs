/*
 * Fades the hit effect's material _Fade value from 0 to 1, then destroys the effect, which unlists
 * itself from its spawner.
 */
using UnityEngine;

public class PooEffect : MonoBehaviour {

	public BirdSpawner spawner;
	public float pooEffectLastTime = 1f;

	private Material _mat;

	public void DoEffect()
	{
		TweenValue = 0f;

		// Go tweens the property by its name, so renaming TweenValue breaks the fade.
		Go.to (this, this.pooEffectLastTime, new GoTweenConfig()
			.floatProp("TweenValue", 1f)
			.setEaseType(GoEaseType.QuadInOut)
			.onComplete((tween) => {
				Destroy(this.gameObject);
		}));
	}

	public float TweenValue {

		get { return _mat.GetFloat("_Fade"); }
		set { _mat.SetFloat("_Fade", value); }
	}

	private void Awake()
	{	
		_mat = renderer.material;
	}

	private void OnDestroy()
	{
		if(spawner != null)
		{
			if(spawner.GoInstances.Contains(this.gameObject))
			{
				spawner.GoInstances.Remove(this.gameObject);
			}
		}

		// renderer.material gave this object its own copy, which is freed here.
		Destroy(_mat);
	}
}
