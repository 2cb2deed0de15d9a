/*
 * Shows combo feedback on the HUD. Each combo value gets a number label that replaces the previous
 * one, and values that match a configured level also get a text label. Fire levels create or
 * intensify a lasting fire effect, and ResetScore clears both, showing a fail effect if a combo
 * number was on screen.
 */
using UnityEngine;

public class UIComboScore : MonoBehaviour
{

    [SerializeField]
    // Thresholds
    private ScoreComboParameters parameters;

    [SerializeField]
    // prefab
    private GameObject comboScoreTextPrefab;

    [SerializeField]
    // prefab
    private GameObject comboScoreNumberPrefab;

    [SerializeField]
    // Fire OnFire effect.
    private GameObject onFirePrefab;

    [SerializeField]
    private GameObject failEffect;

    private GameObject _lastInstance;

    private GameObject _fireInstance;

    /// <summary>
    /// The fail effect appears only while a combo number exists, and the fire is removed either
    /// way.
    /// </summary>
    public void ResetScore()
    {
        if (_lastInstance != null)
        {
            Destroy(_lastInstance);

			GameObject failInstance = Instantiate(failEffect) as GameObject;
            GameUtil.Attach(this.gameObject, failInstance);
        }

        if (_fireInstance != null)
        {
            Destroy(_fireInstance);
        }
    }

    public void AddComboScore(int combo)
    {
        if (_lastInstance != null)
        {
            Destroy(_lastInstance);
        }

        // Only exact scores match and the first matching level wins, so a combo between thresholds
        // shows just its number.
        for (int iparam = 0; iparam < parameters.levels.Length; iparam++)
        {
            ScoreComboParameters.Level level = parameters.levels[iparam];

            if (combo == level.score)
            {
                // Show text label
                GameObject instance = Instantiate(comboScoreTextPrefab) as GameObject;
                instance.GetComponentInChildren<UILabel>().text = level.description;
                GameUtil.Attach(this.gameObject, instance);

                // Update fire intensity by increasing size of particles
                if (level.fire == true)
                {
                    // The first fire level creates the effect; each later one grows its particle
                    // start size by 0.1 and restarts the system so the new size applies.
                    if (_fireInstance == null)
                    {
                        _fireInstance = Instantiate(onFirePrefab) as GameObject;
                        GameUtil.Attach(this.gameObject,_fireInstance);
                    }
                    else
                    {
                        _fireInstance.GetComponentInChildren<ParticleSystem>().startSize += 0.1f;
                        _fireInstance.GetComponentInChildren<ParticleSystem>().Stop();
                        _fireInstance.GetComponentInChildren<ParticleSystem>().Play();
                    }
                }

				break;
            }
        }

        // Update combo number text
        _lastInstance = Instantiate(comboScoreNumberPrefab) as GameObject;
        _lastInstance.GetComponentInChildren<UILabel>().text = combo.ToString();
        GameUtil.Attach(this.gameObject, _lastInstance);
    }
}
