/*
 * Base for level systems driven by GameManager: Init stores the manager, ProcessEventTimeline
 * passes in timeline parameters, Begin starts the work, and CleanUp detaches the manager and stops
 * coroutines.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class GameManagable : PreloadObject
{
    /// <summary>
    /// Timing value shared with subclasses, which may overwrite it from timeline parameters.
    /// </summary>
    [SerializeField]
    protected float delay = 0.0f;

    protected GameManager _gameManager;
    public virtual void Init(GameManager gameManager)
    {
        _gameManager = gameManager;
    }

    public GameManager GameManager
    {
        get
        {
            return _gameManager;
        }
    }

    public virtual void AddTargets(List<Player.CandidateTarget> candidateTargets)
    {
    }

    public virtual void CleanUp()
    {
        _gameManager = null;
        StopAllCoroutines();
    }
    public abstract void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier);
    public abstract void Begin();
}
