using System;
using System.Collections;
using UnityEngine;
using Stateless;

public class GameFlow : MonoBehaviour
{
    #region Members
    protected GameManager _gameManager;

    public Action<bool> OnPause;

    // Statistics
    public float gameTime;

    // Game state
    protected float _lastTimeScale;
	protected bool _paused;
    public bool Paused
    {
        get
        {
            return _paused;
        }
    }

    protected StateMachine<States, Trigger> _stateMachine;
	public StateMachine<States, Trigger> StateMachine
	{
		get
		{
			return _stateMachine;
		}
	}

	protected StateMachine<States, Trigger>.TriggerWithParameters<bool> _secondChanceTrigger;
	public StateMachine<States, Trigger>.TriggerWithParameters<bool> SecondChanceTrigger
	{
		get
		{
			return _secondChanceTrigger;
		}
	}
    #endregion
    
    #region API
    public virtual void Init(GameManager gameManager, EventTimeline timeline)
    {
        _gameManager = gameManager;
        _gameHUD = _gameManager.InGameHUD;
        _timeline = timeline;

        InitStateMachine();

        if (_gameManager.Timeline.levelDefinition.gameType == LevelDefinition.GameType.Story)
        {
            _gameHUD.SetTimer(_gameManager.Timeline.levelDefinition.TotalTime);
        }
        else
		{
            _gameHUD.SetTimer(0f);
		}

        AudioOption.musicOn = AudioOption.musicOn;

        _paused = false;
    }

    public void SwitchPause()
    {
        _paused = !_paused;

        if (_paused)
        {
            _lastTimeScale = Time.timeScale;

            Time.timeScale = 0;
			_stateMachine.Fire(Trigger.Pause);
        }
        else
        {
            Time.timeScale = _lastTimeScale;
			_stateMachine.Fire(Trigger.Resume);

		}

        if (OnPause != null)
            OnPause(_paused);

    }

    private void OnGameFinish(bool win)
    {
        Time.timeScale = 1.0f;
        UserSession.Instance.Save();

        UpdateStatistics(win);
    }

	#endregion

	// Gameplay statistics
    public void SavePlayerStatistics()
    {
        GameState state = UserSession.Instance.GameState;
        state.SetScore(LevelSelectController.lastLevelName, _gameManager.ScoreTracker.Score);

        PlayerStatistics stat = state.Statistics;
        stat.numOfGame += 1;
        stat.score += _gameManager.ScoreTracker.Score;
        stat.totalGameTime += gameTime;
        stat.numOfDeath += GameplayEventRecorder.Instance[GameplayEventRecorder.EventType.Killed];
        stat.numOfEnemyKilled += GameplayEventRecorder.Instance[GameplayEventRecorder.EventType.KillEnemy];
        stat.chestOpen += GameplayEventRecorder.Instance[GameplayEventRecorder.EventType.OpenChest];
        stat.coinGet += GameplayEventRecorder.Instance.SumInt(GameplayEventRecorder.EventType.GetCoin);
	}

    public void UpdateStatistics(bool win)
    {
        SavePlayerStatistics();

        var outParams = GameParameters.Instance.outParameters;
        outParams.gameType = _timeline.levelDefinition.gameType;
        outParams.time = gameTime;
        outParams.scoreGet = _gameManager.ScoreTracker.Score;
        outParams.numOfResart = GameParameters.Instance.inParameters.numOfRestart;
        outParams.win = win;

        UserSession.Instance.Save();
    }

    protected virtual IEnumerator OnEntryPreGame()
    {
        // These game initialization code have to be called in
        // next frame 
        yield return new WaitForEndOfFrame();

        _gameManager.InitPlayer();

        yield return StartCoroutine(_gameHUD.uiStartMessage.ShowStartMessage());

        _stateMachine.Fire(Trigger.GameStart);

        _gameManager.Achievements.onAcquireAchievement = delegate(AchievementsSettings.Achievement achievement)
        {
            UIAchievements.Instance.ShowAchievement(achievement);
        };

    }

	private void ShowEndMessage(bool won)
	{
		Time.timeScale = 1f;

		// Show end message
		var resultsCtx = new ResultsScreen.ResultsContext(won, gameTime, GameplayEventRecorder.Instance[GameplayEventRecorder.EventType.KillEnemy], GameplayEventRecorder.Instance.SumInt(GameplayEventRecorder.EventType.GetCoin), _gameManager.ScoreTracker.Score, UserSession.Instance.GameState.coins);
		_gameManager.InGameHUD.uiEndMessage.ShowEndMessage(resultsCtx, () => 
		{
			if (won)
			{
				_stateMachine.Fire(Trigger.FinishWin);
			}
			else
			{
				_stateMachine.Fire(Trigger.FinishLose);
			}
		});
	}

    protected virtual void OnEntryInGame()
    {
        _gameManager.OnGameStart();
        DeathSecondLifePurchase.PriceMultiply = 1;
    }

    #if true //StateMachine
	public enum States
    {
    	Init,
    	PreGame,
    	InGame,
    	Pause,
		EndGameMessage,
    	EndMenu,
		SecondChance,
    }

	public enum Trigger
    {
        Restart,
        GameStart,
        FinishWin,
        FinishLose,
		GoSecondChance,
		Pause,
		Resume,
    }
	protected void InitStateMachine()
	{
		_stateMachine = new StateMachine<States, Trigger>(States.Init);
		_stateMachine.OnUnhandledTrigger((state, trigger) => 
		{
			UnityEngine.Debug.LogWarning(string.Format("{0} trigger to state {1} not set", state, trigger));
		});

		_secondChanceTrigger = _stateMachine.SetTriggerParameters<bool>(Trigger.GoSecondChance);

		_stateMachine.Configure(States.Init)
			.Permit(Trigger.Restart, States.PreGame);

		bool historyState = false;
		_stateMachine.Configure(States.PreGame)
			.Permit(Trigger.GameStart, States.InGame)
			.Permit(Trigger.Pause, States.Pause)
				.OnEntryFrom(Trigger.Resume, () => historyState = true)
			.OnEntryFrom(Trigger.Restart, () =>
			{
				historyState = true;
				StartCoroutine(OnEntryPreGame());
				_gameHUD.ShowHud = true;
			});

		_stateMachine.Configure(States.InGame)
			.Permit(Trigger.FinishWin, States.EndGameMessage)
			.Permit(Trigger.FinishLose, States.EndGameMessage)
			.Permit(Trigger.GoSecondChance, States.SecondChance)
			.Permit(Trigger.Pause, States.Pause)
			.OnEntry(() => 
			{
				historyState = false;
				_gameHUD.buttonPause.gameObject.SetActive(true);
			})
			.OnEntryFrom(Trigger.Resume, () =>
			{
				StartCoroutine("InGameUpdate");
			})
			.OnEntryFrom(_secondChanceTrigger, (needConfirm) =>
			{
                // Re-run game playing
				StartCoroutine("InGameUpdate");
			})
			.OnEntryFrom(Trigger.GameStart, () =>
			{
                StartCoroutine("InGameUpdate");
                gameTime = 0;
				OnEntryInGame();
			})
			.OnExit(() =>
            {
                // Stop game playing
                StopCoroutine("InGameUpdate");
			});

		_stateMachine.Configure(States.Pause)
			.PermitIf(Trigger.Resume, States.PreGame, 
			          () => historyState == true)
			.PermitIf(Trigger.Resume, States.InGame, 
			          () => historyState == false);
		
        _stateMachine.Configure(States.SecondChance)
            .Permit(Trigger.FinishLose, States.EndGameMessage)
            .Permit(Trigger.GoSecondChance, States.InGame)
            .OnEntryFrom<bool>(_secondChanceTrigger, (needConfirm) =>
             {
                // Pause if needConfirm is true, show confirm dialog first
                 if (needConfirm)
				 {
					Time.timeScale = 0;

                    string content = string.Format(_gameHUD.menuText.secondLifeText, GameParameters.Instance.inParameters.numOfRestart);
                    ConfirmPanel.Instance.ShowChoice(true, content, () =>
                    {
						DeathSecondLifePurchase.PriceMultiply++;
						_stateMachine.Fire(_secondChanceTrigger, false);
						_gameManager.Player.SecondChance();
					}, () =>
                    {
                        _stateMachine.Fire(Trigger.FinishLose);
					}, _gameHUD.menuText.yesText, _gameHUD.menuText.noText, true);
				 }
                 else
                {
                    DeathSecondLifePurchase.PriceMultiply++;
					_stateMachine.Fire(_secondChanceTrigger, false);
					_gameManager.Player.SecondChance();
				 }
             })
            .OnExit(() => Time.timeScale = 1f);

		_stateMachine.Configure(States.EndGameMessage)
			.Permit(Trigger.FinishWin, States.EndMenu)
			.Permit(Trigger.FinishLose, States.EndMenu)
			.OnEntryFrom(Trigger.FinishWin, () => 
			{
				_gameManager.EndGame(true);
				ShowEndMessage(true);
			})
			.OnEntryFrom(Trigger.FinishLose, () => 
			{
				_gameManager.EndGame(false);
				ShowEndMessage(false);
			});
		
		_stateMachine.Configure(States.EndMenu)
			.Permit(Trigger.Restart, States.PreGame)
			.OnEntryFrom(Trigger.FinishWin, () => OnGameFinish(true))
			.OnEntryFrom(Trigger.FinishLose, () => OnGameFinish(false));
	}
	#endif

    #region Coroutines
    protected IEnumerator InGameUpdate()
    {
        while(true)
        {
            gameTime += Time.deltaTime;

            if (_gameManager.Timeline.levelDefinition.gameType == LevelDefinition.GameType.Story)
            {
                _gameHUD.SetTimer(_timeline.levelDefinition.TotalTime - gameTime);
            }
            else
            {
                _gameHUD.SetTimer(gameTime);
            }

            yield return new WaitForEndOfFrame();
        }
    }

    private EventTimeline _timeline;
    private InGameHud _gameHUD;
    #endregion
}
