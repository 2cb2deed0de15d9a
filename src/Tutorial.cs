/*
 * Runs the in-game training as a Stateless state machine driven by a single GoNext trigger, which
 * first fires when gameManager raises onPreloaded. Most teaching states call DoTutorial.
 * DoTutorial shows a title, then plays a Demo coroutine that drives the player through queued taps
 * and swipes, then runs the matching Perform coroutine where the user tries the move. The three
 * test states call DoMission with a timed dodge routine or a wave routine. Coroutines share
 * _generatedEnemy, which SpawnEnemy fills and its removal callback empties, and several of them
 * wait for it to empty. DisableControls switches abilities off, each step re-enables the ones it
 * needs, and several states clear player callbacks when they exit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Stateless;

public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// Steps of the training in the order the Permit chain in InitStateMachine visits them; Init is
    /// only a holding state that the first GoNext leaves.
    /// </summary>
    public enum States
    {
        Init,
        Welcome,
        TutorialStrafe,
        TutorialDodge,
        Test1,
        TutorialJump,
        TutorialDoubleJump,
        Test2,
        TutorialStats,
        TutorialAttack,
        TutorialSuperMove,
        Test3,
        FinishTutorial
    }

    /// <summary>
    /// GoNext is the only trigger, and every transition configured in InitStateMachine uses it.
    /// </summary>
    public enum Trigger
    {
        GoNext,
    }

    [SerializeField] private TutorialHud hud;
    [SerializeField] private TutorialConfig tutorialConfig;
    /// <summary>
    /// State that the first GoNext leads to from Init; Welcome runs the full sequence, and a later
    /// state skips the steps before it.
    /// </summary>
    [SerializeField] private States startState = States.Welcome;
    [SerializeField] private GameManager gameManager;
    private Player _controlledPlayer;
    /// <summary>
    /// Enemies spawned by SpawnEnemy that are still tracked; the removal callback given to
    /// SpawnAEnemy takes them out, and several coroutines wait for Count to reach zero.
    /// </summary>
    private List<Enemy> _generatedEnemy;
    private StateMachine<States, Trigger> _stateMachine;
    private InGameHud _gameHUD;
    private SpawnPoint[] _spawnPoints;
    /// <summary>
    /// Index of the last spawn point handed out by GetSpawnPoint; it starts at 0, so the first call
    /// returns element 1.
    /// </summary>
    private int _spawnIdx;
    /// <summary>
    /// Player position at Start, restored by DoTutorial before each lesson.
    /// </summary>
    private Vector3 _startPos;
    /// <summary>
    /// HUD points the hand icon indicates in the stats lesson: timer at top centre, stats at top
    /// right, score at top left, each 80 units below the top edge.
    /// </summary>
    private Vector3 _touchTimerArea, _touchStatsArea, _touchScoreArea;
    /// <summary>
    /// Tap positions in HUD units, 100 units in from the sides: dodge taps are right then left, 200
    /// up from the bottom; jump taps are right, middle and left, 100 below the top.
    /// </summary>
    private Vector3[] _touchPosJump, _touchPosDodge;
    private float _screenWidth;
    private float _screenHeight;
    /// <summary>
    /// Factor from screen pixels to HUD units; HUD points are divided by it before being queued as
    /// player taps, and screen points are multiplied by it before the hand is drawn.
    /// </summary>
    private float _heightScale;
    private float _border;

    void Awake()
    {
        // Every position below depends on this factor, so it is read first; with a factor of 2 on
        // a 1280 pixel wide screen, _screenWidth is 2560 and the right dodge tap sits at HUD x
        // 2460, which is queued as screen x 1230.
        _heightScale = GameUtil.GetNGUIRatio(this.hud.HandTap.gameObject, 1);
        _border = 100f;
        _screenWidth = Screen.width * _heightScale;
        _screenHeight = Screen.height * _heightScale;
        // GetSpawnPoint walks this array in order, so enemies appear in whatever order
        // RandomizeArray returns.
        _spawnPoints = GameUtil.RandomizeArray(gameManager.SpawnPoints);
        _touchPosDodge = new Vector3[2] {
            new Vector3(_screenWidth-100f, 200, 0),
            new Vector3(100f, 200, 0)
        };
        _touchPosJump = new Vector3[3] {
            new Vector3(_screenWidth-100f, _screenHeight-100f, 0),
            new Vector3(_screenWidth/2f, _screenHeight-100f, 0),
            new Vector3(100f, _screenHeight-100f, 0)
        };
        _touchTimerArea = new Vector3(_screenWidth/2f, _screenHeight-80f);
        _touchStatsArea = new Vector3(_screenWidth-100f, _screenHeight-80f);
        _touchScoreArea = new Vector3(100f, _screenHeight-80f);
    }

    void Start()
    {
        
        _gameHUD = gameManager.InGameHUD;
        _controlledPlayer = gameManager.Player;
        // unlimitedLife is on from the start; the mission setups set it again.
        _controlledPlayer.unlimitedLife = true;
        _generatedEnemy = new List<Enemy>();
        _startPos = _controlledPlayer.transform.position;
        // The machine must exist before onPreloaded can fire; that first GoNext moves it from Init
        // to startState.
        InitStateMachine();
        gameManager.onPreloaded += () => {
            _stateMachine.Fire(Trigger.GoNext);
        };
    }

    /// <summary>
    /// Advances _spawnIdx before reading and wraps with the array length: with 3 points it returns
    /// elements 1, 2, 0, 1 and so on. An empty array makes the modulo throw DivideByZeroException.
    /// </summary>
    private SpawnPoint GetSpawnPoint()
    {
        _spawnIdx = (_spawnIdx + 1) % _spawnPoints.Length;
        return _spawnPoints[_spawnIdx]; 
    }

    /// <summary>
    /// Spawns one enemy at the next spawn point and records it in _generatedEnemy. With attack true
    /// the enemy gets an attackRate between 2 and 4; otherwise attackRate is float.MaxValue and
    /// ResetLastAction is called. It returns the spawn point's transform, not the enemy's, and the
    /// attack lessons project that transform to screen space to aim the hand.
    /// </summary>
    private Transform SpawnEnemy(bool attack = false)
    {
        SpawnPoint spawnPoints = GetSpawnPoint();
        // A one-element array, whose single entry is the default EnemyType value, is passed with
        // speificType set to true.
        SpawnPoint.SpawnData spawnData = new SpawnPoint.SpawnData() {
            enemyTypes = new Enemy.EnemyType[1],
            speificType = true
        };
        // This callback is the only shown code that shrinks _generatedEnemy, so every wait loop on
        // Count depends on SpawnAEnemy invoking it.
        GameObject shikigami = gameManager.SpawnAEnemy(spawnPoints.transform.position, spawnData, en => {
            _generatedEnemy.Remove(en);
        } );
        Enemy enemy = shikigami.GetComponent<Enemy>();
        if(attack) enemy.attackRate = UnityEngine.Random.Range(2f, 4f);
        else {
            enemy.attackRate = float.MaxValue;
            enemy.ResetLastAction();
        }
        _generatedEnemy.Add(enemy);
        return spawnPoints.transform;
    }

    /// <summary>
    /// Destroys every tracked enemy while iterating a copy, so _generatedEnemy can change during
    /// the loop, for example through the removal callback.
    /// </summary>
    private void ClearEnemies()
    {
        List<Enemy> generatedEnemy = new List<Enemy>(_generatedEnemy);
        foreach (Enemy enemy in generatedEnemy)
        {
            enemy.DestroyEnemy(false);
        }
    }

    /// <summary>
    /// Loops until DoTutorial stops it by name. For each dodge position it shows a single-tap hand
    /// whose callback queues the tap on the player, converted back to screen pixels, then waits 2
    /// seconds. After both sides it prompts for Next.
    /// </summary>
    IEnumerator DemoStrafe()
    {
        hud.StartStrafeIndicator();
        while (true)
        {
            foreach (Vector3 touchPos3D in _touchPosDodge)
            {
                // Each callback captures its own copy of the position, so a callback that runs
                // later still taps the side it was shown for.
                Vector3 touchPos = touchPos3D;
                hud.ShowHandAction("single tap", touchPos, Vector2.up, () => {
                    _controlledPlayer.QueueTap((Vector2)(touchPos/_heightScale));
                }, .5f, true);
                yield return new WaitForSeconds(2f);
            }
            hud.ShowPopup("Click [ff0000]Next[-] to try it.");
            hud.ShowButton(0);
        }
    }

    /// <summary>
    /// Lets the user strafe while the hand hints at both sides every 2 seconds; the hint loop never
    /// ends on its own, so forceContinue has to stop it. The onStrafe closure shares count: on the
    /// second strafe the handler removes itself and asks for Next, so a third strafe shows nothing.
    /// </summary>
    IEnumerator PerformStrafe ()
    {
        hud.StartStrafeIndicator();
        _controlledPlayer.strafeEnabled = true;
        int count = 0;
        _controlledPlayer.onStrafe = () => {
            hud.ShowPopup("Not bad. Do it again.");
            if(++count == 2) {
                _controlledPlayer.onStrafe = null; 
                hud.ShowPopup("Click [ff0000]Next[-] to go on.");
            }
        };
        while(true)
        {
            foreach (Vector3 touchPos3D in _touchPosDodge)
            {
                hud.ShowHandAction("single tap", touchPos3D);
                yield return new WaitForSeconds(2f);
            }
        }
    }

    /// <summary>
    /// Same as DemoStrafe, except each hand action queues two taps at the same point, the second
    /// passing true, to feed the player a double tap.
    /// </summary>
    IEnumerator DemoRoll()
    {
        hud.StartStrafeIndicator();
        while (true)
        {
            foreach (Vector3 touchPos3D in _touchPosDodge)
            {
                Vector3 touchPos = touchPos3D;
                hud.ShowHandAction("double tap", touchPos, Vector2.up, () => {
                    _controlledPlayer.QueueTap((Vector2)(touchPos/_heightScale));
                    _controlledPlayer.QueueTap((Vector2)(touchPos/_heightScale), true);
                }, .5f, true);
                yield return new WaitForSeconds(2f);
            }
            hud.ShowPopup("Click [ff0000]Next[-] to try it.");
        }
    }

    /// <summary>
    /// Enables strafe as well as dodge; onDodge counts dodges and unhooks itself on the second one,
    /// as in PerformStrafe.
    /// </summary>
    IEnumerator PerformRoll ()
    {
        hud.StartStrafeIndicator();
        _controlledPlayer.strafeEnabled = true;
        _controlledPlayer.dodgeEnabled = true;
        int count = 0;
        _controlledPlayer.onDodge = () => {
            hud.ShowPopup("Not bad. Do it again.");
            if(++count == 2) {
                _controlledPlayer.onDodge = null;
                hud.ShowPopup("Click [ff0000]Next[-] to go on.");
            }
        };
        while(true)
        {
            foreach (Vector3 touchPos3D in _touchPosDodge)
            {
                hud.ShowHandAction("double tap", touchPos3D);
                yield return new WaitForSeconds(2f);
            }
        }
    }

    /// <summary>
    /// Jump demo over the three top positions: one queued tap per position, 2 seconds apart.
    /// </summary>
    IEnumerator DemoJump()
    {
        hud.StartJumpIndicator();
        while (true)
        {
            foreach (Vector3 touchPos3D in _touchPosJump)
            {
                Vector3 touchPos = touchPos3D;
                hud.ShowHandAction("single tap", touchPos, Vector2.up, () => {
                    _controlledPlayer.QueueTap((Vector2)(touchPos/_heightScale));
                }, .5f, true);
                yield return new WaitForSeconds(2f);
            }
            hud.ShowPopup("Click [ff0000]Next[-] to try it.");
        }
    }

    /// <summary>
    /// Turns every control off, then enables strafe, dodge and jump. The handler is added with +=
    /// and counts every jump, single or double. On the third jump it sets onJump to null, which
    /// drops all handlers, and asks for Next.
    /// </summary>
    IEnumerator PerformJump ()
    {
        hud.StartJumpIndicator();
        DisableControls();
        _controlledPlayer.strafeEnabled = true;
        _controlledPlayer.dodgeEnabled = true;
        _controlledPlayer.jumpEnabled = true;
        int count = 0;
        _controlledPlayer.onJump += (isDouble) => {
            hud.ShowPopup("Good. Try it again!");
            if(++count == 3) {
                _controlledPlayer.onJump = null;
                hud.ShowPopup("Click [ff0000]Next[-] to go on.");
            }
        };
        while(true)
        {
            foreach (Vector3 touchPos3D in _touchPosJump)
            {
                hud.ShowHandAction("single tap", touchPos3D);
                yield return new WaitForSeconds(2f);
            }
        }
    }

    /// <summary>
    /// For each position it shows the double-tap hand, waits 0.7 seconds, sets autoDoubleJumpCount
    /// to 1 and only then queues a single tap, then pauses 2 seconds. doubleJumpEnabled is switched
    /// on after DisableControls.
    /// </summary>
    IEnumerator DemoDoubleJump()
    {
        hud.StartJumpIndicator();
        DisableControls();
        _controlledPlayer.doubleJumpEnabled = true;
        while (true)
        {
            foreach (Vector3 touchPos3D in _touchPosJump)
            {
                Vector3 touchPos = touchPos3D;
                hud.ShowHandAction("double tap", touchPos, Vector2.up, null, .5f, true);
                yield return new WaitForSeconds(.7f);
                _controlledPlayer.autoDoubleJumpCount = 1;
                _controlledPlayer.QueueTap((Vector2)(touchPos/_heightScale));
                yield return new WaitForSeconds(2f);
            }
            hud.ShowPopup("Click [ff0000]Next[-] to try it.");
        }
    }

    /// <summary>
    /// Only jumps reported with isDouble true are counted; on the third the handler unhooks itself.
    /// onJump is assigned with =, which replaces any handler left from earlier steps.
    /// </summary>
    IEnumerator PerformDoubleJump ()
    {
        hud.StartJumpIndicator();
        DisableControls();
        _controlledPlayer.strafeEnabled = true;
        _controlledPlayer.dodgeEnabled = true;
        _controlledPlayer.jumpEnabled = true;
        _controlledPlayer.doubleJumpEnabled = true;
        int count = 0;
        _controlledPlayer.onJump = (isDouble) => {
            if (isDouble) {
                hud.ShowPopup("Good. Try it one more time!");
                if(++count == 3) {
                    _controlledPlayer.onJump = null;
                    hud.ShowPopup("Click [ff0000]Next[-] to go on.");
                }
            }
        };
        while(true)
        {
            foreach (Vector3 touchPos3D in _touchPosJump)
            {
                hud.ShowHandAction("double tap", touchPos3D, Vector2.up, null, .5f, true);
                yield return new WaitForSeconds(2f);
            }
        }
    }

    /// <summary>
    /// Explains the attack bar with timed popups. It then spawns non-attacking enemies one at a
    /// time and has the hand swipe from the player towards each spawn point, queuing that swipe on
    /// the player. Each enemy must leave _generatedEnemy before a 3 second pause and the next
    /// spawn. After three enemies it prompts for Next and repeats. Both super move values are set
    /// to 0 first.
    /// </summary>
    IEnumerator DemoAttack()
    {
        int count = 0;
        Camera cam = Camera.main;
        _gameHUD.ShowHud = true;
        _controlledPlayer.SuperMoveGauge = 0f;
		_controlledPlayer.superMoveFillRate = 0f;

        hud.ShowHandAction("point", _touchStatsArea);
        hud.ShowPopup("White bar is the [ff0000]ATTACK BAR[-].");
        yield return new WaitForSeconds(4f);
        hud.ShowPopup("You can only attack when it's full.");
        yield return new WaitForSeconds(4f);
        hud.ShowPopup("Attacking will use it.");
        yield return new WaitForSeconds(4f);
        hud.ShowPopup("To attack [ff0000]Swipe towards the enemy[-].");
        while(true) 
        {
            for (int i = 0; i < 3; i++) 
            {
                Transform trans = SpawnEnemy();
                Vector3 screenPosEnemy = cam.WorldToScreenPoint(trans.position);
                Vector3 screenPosPlayer = cam.WorldToScreenPoint(_controlledPlayer.cachedTransform.position);
                // WorldToScreenPoint gives pixels: the hand is drawn at the pixel values times
                // _heightScale, while QueueSwipe receives the raw pixel positions.
                hud.ShowHandAction("swipe", screenPosPlayer*_heightScale, (Vector2)((screenPosEnemy-screenPosPlayer)*_heightScale), () => {
                    _controlledPlayer.QueueSwipe(screenPosPlayer, screenPosEnemy);
                }, .5f, true);
                while(_generatedEnemy.Count > 0)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(3f);
            }
            hud.ShowPopup("Click [ff0000]Next[-] to try it.");
        }
    }

    /// <summary>
    /// Spawns one enemy at a time and shows the swipe hint without queuing input, then waits until
    /// _generatedEnemy is empty before the next spawn. count first exceeds 2 on the third cleared
    /// enemy, and every clear after that repeats the Next prompt.
    /// </summary>
    IEnumerator PerformAttack ()
    {
        ClearEnemies();
        _controlledPlayer.attackEnabled = true;
        _controlledPlayer.strafeEnabled = true;
        _controlledPlayer.dodgeEnabled = true;
        _controlledPlayer.jumpEnabled = true;
        _controlledPlayer.doubleJumpEnabled = true;
        int count = 0;
        Camera cam = Camera.main;
        while(true)
        {
            Transform trans = SpawnEnemy();
            Vector3 screenPosEnemy = cam.WorldToScreenPoint(trans.position);
            Vector3 screenPosPlayer = cam.WorldToScreenPoint(_controlledPlayer.cachedTransform.position);
            hud.ShowHandAction("swipe", screenPosPlayer*_heightScale, (Vector2)((screenPosEnemy-screenPosPlayer)*_heightScale), null, .5f, true);
            while(_generatedEnemy.Count > 0)
            {
                yield return null;
            }
            if(++count > 2)
                hud.ShowPopup("Click [ff0000]Next[-] to go on.");
        }
    }

    /// <summary>
    /// Each round spawns three enemies and charges the super bar from 0 at fill rate 0.3, pointing
    /// at the stats area every 0.5 seconds until the gauge reaches 1. It then shows a downward
    /// swipe from the centre and queues that swipe 2 seconds later. The fill rate goes back to 0,
    /// and the button stays hidden until all three enemies are gone.
    /// </summary>
    IEnumerator DemoSuperMove()
    {
        ClearEnemies();
        _gameHUD.ShowHud = true;
        while (true) 
        {
            for (int i = 0; i < 3; i++) 
            {
                SpawnEnemy();
            }
            _controlledPlayer.SuperMoveGauge = 0f;
            _controlledPlayer.superMoveFillRate = .3f;
            hud.ShowPopup("Wait for your [ff0000]SUPER BAR[-] to charge.");
            while(_controlledPlayer.SuperMoveGauge < 1f)
            {
                hud.ShowHandAction("point", _touchStatsArea, Vector2.up, () => {}, 0f, false);
                yield return new WaitForSeconds(.5f);
            }
            hud.ShowPopup("Swipe down.");
            Vector2 startPos = new Vector2(_screenWidth/2, _screenHeight/2);
            hud.ShowHandAction("swipe", startPos, -Vector2.up, () => {}, .5f, true);
            yield return new WaitForSeconds(2f);
            // The swipe runs from the screen centre, converted back to pixels, straight down by 10
            // pixels.
            _controlledPlayer.QueueSwipe(startPos/_heightScale, (startPos/_heightScale)-Vector2.up*10f);
            _controlledPlayer.superMoveFillRate = 0f;
            hud.HideButton();
            while(_generatedEnemy.Count > 0)
            {
                yield return null;
            }
            hud.ShowButton(0);
            yield return new WaitForSeconds(2f);
            hud.ShowPopup("Click [ff0000]Next[-] to try it.");
            yield return new WaitForSeconds(4f);
        }
    }

    /// <summary>
    /// Uses the same round structure as DemoSuperMove, but the user performs the swipe. onSuperMove
    /// hides the button on the first super move and unhooks itself. The fill rate stays at 0.3
    /// across rounds, and the gauge is not reset between them.
    /// </summary>
    IEnumerator PerformSuperMove ()
    {
        ClearEnemies();
        _gameHUD.ShowHud = true;
        _controlledPlayer.strafeEnabled = true;
        _controlledPlayer.dodgeEnabled = true;
        _controlledPlayer.jumpEnabled = true;
        _controlledPlayer.doubleJumpEnabled = true;
        _controlledPlayer.superMoveEnabled = true;
        _controlledPlayer.onSuperMove = () => {
            _controlledPlayer.onSuperMove = null;
            hud.HideButton();
        };
        _controlledPlayer.SuperMoveGauge = 0f;
        _controlledPlayer.superMoveFillRate = .3f;
        while(true)
        {
            for (int i = 0; i < 3; i++) 
            {
                SpawnEnemy();
            }
            // Hand target 100 units from the right edge and 50 below the top, both derived from
            // _border.
            Vector2 barLocation = new Vector2(_screenWidth-_border, _screenHeight-_border/2);
            while(_controlledPlayer.SuperMoveGauge < 1f)
            {
                hud.ShowHandAction("point", barLocation, Vector2.up, () => {}, 0f, false);
                yield return new WaitForSeconds(.5f);
            }
            Vector2 startPos = new Vector2(_screenWidth/2, _screenHeight/2);
            hud.ShowHandAction("swipe", startPos, -Vector2.up, null, .5f, true);
            while(_generatedEnemy.Count > 0)
            {
                yield return null;
            }
            hud.ShowPopup("Click [ff0000]Next[-] to go on.");
            hud.ShowButton();
        }
    }

    /// <summary>
    /// Runs once rather than looping: it points at the score, timer and stats areas in 3 second
    /// steps, then asks for Next. Its own bottom message fires GoNext when dismissed, as does the
    /// message shown by the TutorialStats entry action.
    /// </summary>
    IEnumerator DemoStats()
    {
        DisableControls();
        hud.StopJumpIndicator();
        hud.StopStrafeIndicator();
        _controlledPlayer.SuperMoveGauge = 0f;
        _controlledPlayer.superMoveFillRate = 0f;
        _gameHUD.ShowHud = true;
        hud.ShowMessage(TutorialHud.MenuPos.Bottom, "Learn your game stats.", () => {
            _stateMachine.Fire(Trigger.GoNext);
        }, false);
        hud.ShowPopup("Score and coins.", 3f);
        hud.ShowHandAction("point", _touchScoreArea);
        yield return new WaitForSeconds(3f);
        hud.ShowPopup("Game timer.", 3f);
        hud.ShowHandAction("point", _touchTimerArea);
        yield return new WaitForSeconds(3f);
        hud.ShowPopup("Green blocks are your life.");
        hud.ShowHandAction("point", _touchStatsArea);
        yield return new WaitForSeconds(3f);
        hud.ShowPopup("When they are all gone you will lose.");
        yield return new WaitForSeconds(3f);
        hud.HideHand();
        hud.ShowPopup("Click [ff0000]Next[-] to go on.");
    }

    /// <summary>
    /// Switches off every player ability flag the tutorial sets; steps call it before re-enabling
    /// only what they need.
    /// </summary>
    private void DisableControls()
    {
        _controlledPlayer.attackEnabled = false;
        _controlledPlayer.dodgeEnabled = false;
        _controlledPlayer.strafeEnabled = false;
        _controlledPlayer.jumpEnabled = false;
        _controlledPlayer.superMoveEnabled = false;
        _controlledPlayer.doubleJumpEnabled = false;
    }

    /// <summary>
    /// Runs one lesson as a chain of message callbacks. First a centred title; dismissing it starts
    /// the Demo coroutine and shows the help text. Dismissing that stops the demo, starts Perform
    /// and shows a Try It message. Finally hud.forceContinue stops Perform and fires GoNext.
    /// routine must complete two method names, for example "Strafe" for DemoStrafe and
    /// PerformStrafe. top chooses Top or Bottom for the help messages.
    /// </summary>
    private void DoTutorial(string title, string help, string routine, bool top = true)
    {
        TutorialHud.MenuPos orientation = top ? TutorialHud.MenuPos.Top : TutorialHud.MenuPos.Bottom;
        hud.HidePopup();
        hud.StopJumpIndicator();
        hud.StopStrafeIndicator();
        // Each lesson starts from the player position recorded in Start.
        _controlledPlayer.transform.position = _startPos;
        hud.ShowMessage(TutorialHud.MenuPos.Centre, title, () => {
            DisableControls();
            hud.HidePopup();
            hud.LabelDemo.gameObject.SetActive(true);
            // Started by name because Unity's StopCoroutine(string) only stops coroutines that
            // were started with a string, and both stops below use the name.
            StartCoroutine("Demo" + routine);
            hud.ShowMessage(orientation, help, () => {
                hud.LabelDemo.gameObject.SetActive(false);
                StopCoroutine("Demo" + routine);
                hud.StopJumpIndicator();
                hud.StopStrafeIndicator();
                hud.HideHand();
                hud.HideButton();
                hud.ShowPopup("Try It!", 1f);
                hud.ShowMessage(top ? TutorialHud.MenuPos.Top : TutorialHud.MenuPos.Bottom, "[ff0000]Try It: [-]" + help);
                hud.ShowButton();
                StartCoroutine("Perform" + routine);
                hud.forceContinue = () => {
                    StopCoroutine("Perform" + routine);
                    hud.HideHand();
                    hud.HideMessage();
                    DisableControls();
                    _stateMachine.Fire(Trigger.GoNext);
                };
            }, 1f, false);
        }, 1f, true);
    }

    /// <summary>
    /// Spawns count attacking enemies every 5 seconds and clears them after each interval, until
    /// counter falls from timer to 0 in steps of 5. With timer 15 there are rounds at 15, 10 and 5
    /// seconds left. A hit resets counter to timer and clears enemies and shurikens. The loop ends
    /// once counter is 0 or below.
    /// </summary>
    IEnumerator DodgeMission(string message, int count, int timer)
    {
        int counter = timer;
        _controlledPlayer.onHit = () => {
            hud.ShowPopup("You got hit. Try again!");
            counter = timer;
            ClearEnemies();
            gameManager.ClearShurikens();
        };
        // message is a format string: a {0} in it shows counter, and text without a placeholder
        // passes through unchanged.
        hud.ShowPopup(string.Format(message, counter));
        yield return new WaitForSeconds(2f);
        while(counter > 0)
        {
            for (int i = 0; i < count; i++) 
            {
                SpawnEnemy(true);
            }
            hud.ShowPopup(String.Format("{0} seconds left.", counter));
            yield return new WaitForSeconds(5f);
            counter-=5;
            ClearEnemies();
        }
        DisableControls();
        gameManager.ClearShurikens();
        hud.ShowPopup("Click [ff0000]Next[-] to go on.");
        hud.ShowButton(0);
    }

    /// <summary>
    /// Runs three waves of three attacking enemies; each wave waits until _generatedEnemy is empty,
    /// then 2 more seconds. The hit check compares the count before incrementing, so three hits are
    /// tolerated. The fourth hit (old value 3) clears the field and sets waveCounter to 0, which
    /// the loop's increment turns back into wave 1. After wave 3 it cleans up and fires GoNext
    /// itself.
    /// </summary>
    IEnumerator AttackMission()
    {
        ClearEnemies();
        hud.StopStrafeIndicator();
        hud.StopJumpIndicator();
        _gameHUD.ShowHud = true;
        _controlledPlayer.SuperMoveGauge = 0f;
        _controlledPlayer.superMoveFillRate = .02f;
        int waveCounter = 0;
        int hitCount = 0;
        _controlledPlayer.onHit = () => {
            if(hitCount++ > 2)
            {
                ClearEnemies();
                gameManager.ClearShurikens();
                hud.ShowPopup("You were hit too many times. Try again!");
                hitCount = 0;
                waveCounter = 0;
            }
        };
        hud.ShowPopup("Destroy the Ninjas.");
        yield return new WaitForSeconds(2f);
        hud.ShowPopup("Don't get hit more than [ff0000]3[-] times.");
        yield return new WaitForSeconds(2f);
        waveCounter = 1;
        while(waveCounter <= 3)
        {
            if(waveCounter <= 3)
                hud.ShowPopup(String.Format("Wave {0}", waveCounter));
            else break;
            SpawnEnemy(true);
            SpawnEnemy(true);
            SpawnEnemy(true);
            while(_generatedEnemy.Count > 0)
            {
                yield return null;
            }
            yield return new WaitForSeconds(2f);
            waveCounter++;
        }
        ClearEnemies();
        gameManager.ClearShurikens();
        DisableControls();
        _stateMachine.Fire(Trigger.GoNext);
    }

    /// <summary>
    /// Shows the mission title centred. On dismissal it runs onStart to enable abilities, starts
    /// routine and shows info at the bottom. The entry actions create routine anew each time they
    /// run, so each entry gets a fresh iterator.
    /// </summary>
    private void DoMission(string mission, string info, IEnumerator routine, Action onStart)
    {
        DisableControls();
        hud.StopJumpIndicator();
        hud.StopStrafeIndicator();
        hud.HidePopup();
        hud.ShowMessage(TutorialHud.MenuPos.Centre, mission, () => {
            onStart();
            StartCoroutine(routine);
            // Dismissing the bottom message stops the mission coroutine, the only one running by
            // then, and advances the state.
            hud.ShowMessage(TutorialHud.MenuPos.Bottom, info, () => {
                StopAllCoroutines();
                DisableControls();
                _stateMachine.Fire(Trigger.GoNext);
            }, false);
        }, true);
    }

    /// <summary>
    /// Builds a linear chain on GoNext: Init to startState, then Welcome through FinishTutorial in
    /// enum order. Entry actions start each step, and exit actions null player callbacks such as
    /// onStrafe and onDodge.
    /// </summary>
    void InitStateMachine ()
    {
        _stateMachine = new StateMachine<States, Trigger>(States.Init);
        // Init only forwards to startState, so the inspector value chooses where the sequence
        // begins.
        _stateMachine.Configure(States.Init)
            .Permit(Trigger.GoNext, startState);

        _stateMachine.Configure(States.Welcome)
            .OnEntry(() => { 
                DisableControls();
                hud.ShowMessage(TutorialHud.MenuPos.Centre, "LET'S BEGIN TRAINING", () => {
                    _stateMachine.Fire(Trigger.GoNext);
                }, true);
            })
            .Permit(Trigger.GoNext, States.TutorialStrafe);

        _stateMachine.Configure(States.TutorialStrafe)
            .OnEntry(() => DoTutorial("SIDE STEPPING", "Tap the lower-left or right to side step.", "Strafe"))
            .OnExit(() => { _controlledPlayer.onStrafe = null; })
            .Permit(Trigger.GoNext, States.TutorialDodge);

        _stateMachine.Configure(States.TutorialDodge)
            .OnEntry(() => DoTutorial("DODGING", "Double-tap the lower-left or right to dodge.", "Roll"))
            .OnExit(() => { _controlledPlayer.onDodge = null; })
            .Permit(Trigger.GoNext, States.Test1);

        // First test: 15 seconds with one enemy per round, with only strafe and dodge enabled.
        _stateMachine.Configure(States.Test1)
            .OnEntry(() => DoMission("LET'S TEST YOUR SKILLS.", "DODGE THE SHURIKENS", DodgeMission("Practice dodging.", 1, 15), () => {
                hud.StartStrafeIndicator();
                _controlledPlayer.unlimitedLife = true;
                _controlledPlayer.strafeEnabled = true;
                _controlledPlayer.dodgeEnabled = true;
            }))
            .OnExit(() => { _controlledPlayer.onJump = null; })
            .Permit(Trigger.GoNext, States.TutorialJump);

        _stateMachine.Configure(States.TutorialJump)
            .OnEntry(() => DoTutorial("JUMPING", "Tap the top-left, top-middle or top-right to jump in that direction.", "Jump", false))
            .OnExit(() => { _controlledPlayer.onJump = null; })
            .Permit(Trigger.GoNext, States.TutorialDoubleJump);

        _stateMachine.Configure(States.TutorialDoubleJump)
            .OnEntry(() => DoTutorial("AIR JUMPING", "When falling tap the top-left, top-middle or top-right to jump again.", "DoubleJump", false))
            .OnExit(() => { _controlledPlayer.onJump = null; })
            .Permit(Trigger.GoNext, States.Test2);

        // Second test: two enemies per round for 20 seconds, four 5 second rounds, with jumps also
        // allowed.
        _stateMachine.Configure(States.Test2)
            .OnEntry(() => DoMission("LET'S TEST YOUR SKILLS.", "DODGE THE SHURIKENS", DodgeMission("Practice dodging and jumping.", 2, 20), () => {
                hud.StartStrafeIndicator();
                hud.StartJumpIndicator();
                _controlledPlayer.unlimitedLife = true;
                _controlledPlayer.strafeEnabled = true;
                _controlledPlayer.dodgeEnabled = true;
                _controlledPlayer.jumpEnabled = true;
                _controlledPlayer.doubleJumpEnabled = true;
            }))
            .OnExit(() => { _controlledPlayer.onJump = null; })
            .Permit(Trigger.GoNext, States.TutorialStats);

        // Stats has no Perform step; DemoStats is started by name so that the dismissal callback
        // can stop it before advancing.
        _stateMachine.Configure(States.TutorialStats)
            .OnEntry(() => { 
                hud.ShowButton();
                StartCoroutine("DemoStats");
                hud.ShowMessage(TutorialHud.MenuPos.Bottom, "GAME INTERFACE", () => {
                    hud.HideHand();
                    hud.HideMessage();
                    StopCoroutine("DemoStats");
                    _stateMachine.Fire(Trigger.GoNext);
                }, true);
            }).Permit(Trigger.GoNext, States.TutorialAttack);

        _stateMachine.Configure(States.TutorialAttack)
            .OnEntry(() => DoTutorial("ATTACKING", "Swipe in the direction of an enemy to attack.", "Attack", false))
            .OnExit(() => { _controlledPlayer.onAttack = null; })
            .Permit(Trigger.GoNext, States.TutorialSuperMove);

        _stateMachine.Configure(States.TutorialSuperMove)
            .OnEntry(() => DoTutorial("SUPER MOVE", "Swipe down to perform a super move.", "SuperMove", false))
            .OnExit(() => { _controlledPlayer.onSuperMove = null; })
            .Permit(Trigger.GoNext, States.Test3);

        // Final test enables every ability; AttackMission advances on its own after three waves,
        // and dismissing the bottom message also advances.
        _stateMachine.Configure(States.Test3)
            .OnEntry(() => DoMission("Final Test. Use all your skills.", "Survive 3 waves of enemies.", AttackMission(), () => {
                _controlledPlayer.unlimitedLife = true;
                _controlledPlayer.strafeEnabled = true;
                _controlledPlayer.dodgeEnabled = true;
                _controlledPlayer.jumpEnabled = true;
                _controlledPlayer.doubleJumpEnabled = true;
                _controlledPlayer.attackEnabled = true;
                _controlledPlayer.superMoveEnabled = true;
            }))
            .OnExit(() => { _controlledPlayer.onJump = null; })
            .Permit(Trigger.GoNext, States.FinishTutorial);

        // Two chained centred messages; dismissing the second sets the menu's start trigger and
        // clears LevelSelectController.modeSelected before gameManager quits the level.
        _stateMachine.Configure(States.FinishTutorial)
            .OnEntry(() => { 
                DisableControls();
                hud.ShowMessage(TutorialHud.MenuPos.Centre, "You've passed your training!", () => {
                    hud.ShowMessage(TutorialHud.MenuPos.Centre, "Begin your quest!", () => {
                        MenuController.initTrigger = MenuController.Trigger.ToLevelSelect;
                        LevelSelectController.modeSelected = false;
                        gameManager.QuitCurrentLevel();
                    }, true);
                }, 2f, true);
            });
    }
}
