/*
 * Drives the main menu as a Stateless state machine in which each submenu is a state with its own
 * controller and camera pose. Awake loads the session, wires the audio options and configures Main
 * and every Location so each can Return to Main. It then either jumps straight to the location
 * matching the static initTrigger or fires Return to enter Main. Location buttons bound on
 * entering Main call LockCamera, which fires the trigger and tweens the shared camera toward the
 * target camera. GoBack tweens back toward a copy of the starting camera.
 */
using UnityEngine;
using System.Collections;
using Stateless;

public class MenuController : BaseMenuController {

    private static MenuController _instance;

    /// <summary>
    /// Found in the scene on first use and cached afterwards; it stays null if no instance exists.
    /// </summary>
    public static MenuController Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(MenuController)) as MenuController;
            }
            return _instance;
        }
    }

    public enum State {
        Init,
        Main,
        Player,
        Shop,
        Score,
        LevelSelect,
        Option
    }

    public enum Trigger {
        ToLevelSelect,
        ToPlayer,
        ToShop,
        ToScore,
        ToOption,
        Return
    }

    /// <summary>
    /// Static. Any value other than Return makes the next Awake open that location directly, and
    /// Awake then resets it to Return so this happens once.
    /// </summary>
    public static Trigger initTrigger = Trigger.Return;

    [SerializeField] SceneLoader _sceneLoader;

    [SerializeField]
    BaseMenuController mainMenuLogic;

    [SerializeField]
    Camera activeCamera;

    /// <summary>
    /// One submenu: its state and trigger, a camera used only as a pose, the button that opens it,
    /// an optional animation, and the controller whose Enter and Leave run on state entry and exit.
    /// </summary>
    [System.Serializable]
    class Location {
        public State state = State.Main;
        public Trigger trigger = Trigger.Return;
        public Camera targetCamera;
        public UIButtonMessage collider;
        public Animation anim;
        public BaseMenuController logic;
    }

    [SerializeField]
    Location[] locations;

    [SerializeField]
    GameObject mainMenu;


    public UIButton CloseButton {
        get {
            return _closeButton;
        }
    }
    [SerializeField] UIButton _closeButton;

    [SerializeField]
    UICheckbox soundOptionSprite;

    [SerializeField]
    UICheckbox musicOptionSprite;

    [SerializeField]
    GenericObject buttonFacebook;

    [SerializeField]
    string tutorialLevel;

    public GenericObject ButtonFacebook {
        get {
            return buttonFacebook;
        }
    }

    /// <summary>
    /// Refreshes the Facebook label once a second until stopped. Leave calls StopAllCoroutines,
    /// which also ends it.
    /// </summary>
    IEnumerator CheckLoginStatus() {
        WaitForSeconds yieldSecond = new WaitForSeconds(1f);
        while (true) {
            yield return yieldSecond;
            UpdateFBButton();
        }
    }

    /// <summary>
    /// A copy of activeCamera made in Awake that keeps its starting pose. It is disabled and has no
    /// AudioListener, and serves only as the Return target.
    /// </summary>
    Camera cameraMain;

    StateMachine<State, Trigger> _stateMachine;

    void Awake() {
        FacebookFacade.Init(() => { UpdateFBButton(); });

        UserSession.Instance.Load();
        Localization.instance.currentLanguage = "English";

        // init option UI
        soundOptionSprite.isChecked = AudioOption.soundOn;
        musicOptionSprite.isChecked = AudioOption.musicOn;
        soundOptionSprite.onStateChange = (bool state) => { AudioOption.soundOn = state; };
        musicOptionSprite.onStateChange = (bool state) => { AudioOption.musicOn = state; };

        // setup state machine

        _stateMachine = new StateMachine<State, Trigger>(State.Init);

        // transitions from init state
        _stateMachine.Configure(State.Init)
            .Permit(Trigger.Return, State.Main)
            .Permit(Trigger.ToShop, State.Shop)
            .Permit(Trigger.ToScore, State.Score)
            .Permit(Trigger.ToLevelSelect, State.LevelSelect)
            .Permit(Trigger.ToPlayer, State.Player)
            .Permit(Trigger.ToOption, State.Option);

        // transisions from main menu state, standard Logic
        _stateMachine.Configure(State.Main)
            .Permit(Trigger.ToShop, State.Shop)
            .Permit(Trigger.ToScore, State.Score)
            .Permit(Trigger.ToLevelSelect, State.LevelSelect)
            .Permit(Trigger.ToPlayer, State.Player)
            .Permit(Trigger.ToOption, State.Option)
            .OnEntry(() => { mainMenuLogic.Enter(); })
            .OnExit(() => { mainMenuLogic.Leave(); });

        foreach (var t in locations) {
            // Copied into a local so each entry and exit closure keeps its own location.
            var loc = t;
            // Target cameras never render; LockCamera only reads their field of view and
            // transform.
            loc.targetCamera.enabled = false;
            _stateMachine.Configure(t.state)
            .Permit(Trigger.Return, State.Main)
            .OnEntry(() => { loc.logic.Enter(); })
            .OnExit(() => { loc.logic.Leave(); });

        }

        cameraMain = Instantiate(activeCamera) as Camera;
        cameraMain.enabled = false;
        Destroy(cameraMain.GetComponent<AudioListener>());

        // The main menu is hidden at once and LockCamera fires the matching trigger from Init,
        // which permits every trigger. If no location matches, the state stays Init.
        if (initTrigger != Trigger.Return) {
            LeaveImmediate(mainMenu);
            foreach (var t in locations) {
                if (t.trigger == initTrigger) {
                    if (t.anim != null) {
                        t.anim.Play();
                        t.anim[t.anim.clip.name].normalizedTime = 0;
                        t.anim[t.anim.clip.name].normalizedSpeed = 1f;
                    }

                    LockCamera(t.targetCamera, t.trigger);
                    break;
                }
            }

            initTrigger = Trigger.Return;
        } else {
            // Return moves Init to Main, whose OnEntry runs mainMenuLogic.Enter.
            _stateMachine.Fire(initTrigger);
        }

        Achievements.Instance.onAcquireAchievement = (AchievementsSettings.Achievement achievement) => {
            UIAchievements.Instance.ShowAchievement(achievement);
        };

        // show ratemebox
        var userData = UserSession.Instance.GameState;
        // Once the counter passes 5 it is reset to 0, and the prompt is shown unless the player
        // has already rated or cancelled.
        if (userData.ratingTime > 5) {
            userData.ratingTime = 0;
            if (!RateMeManager.HasRatedOrCancelled) {
                RateMeManager.Rate((bool success) => { });
            }
        }


        UpdateFBButton();

    }

    void UpdateFBButton() {
        if (FacebookFacade.LoggedIn) {
            ButtonFacebook.Label.text = "Signed in";
        } else {
            ButtonFacebook.Label.text = "Sign in";
        }
    }

    /// <summary>
    /// Saves the session whenever this menu is torn down, including on scene changes.
    /// </summary>
    void OnDestroy() {
        UserSession.Instance.Save();
    }

    public override void Enter() {
        UpdateFBButton();
        ButtonFacebook.ButtonA.OnReleased = OnFacebookConnect;

        // The close button is hidden on the main menu; Leave shows it again when a submenu opens.
        NGUITools.SetActive(_closeButton.gameObject, false);
        // Location handlers are bound in the SpringIn callback; Leave unbinds them.
        SpringIn(mainMenu, () => {
            foreach (var t in locations) {
                var localT = t;
                localT.collider.OnReleased = () => {
                    if (localT.anim != null) {
                        localT.anim.Play();
                        localT.anim[localT.anim.clip.name].normalizedTime = 0;
                        localT.anim[localT.anim.clip.name].normalizedSpeed = 1f;
                    }
                    if (localT.trigger == Trigger.ToLevelSelect) {
                        // The first press of level select marks the tutorial as played, saves, and
                        // loads the tutorial scene instead of opening level select.
                        if (!UserSession.Instance.GameState.tutorialPlayed) {
                            UserSession.Instance.GameState.tutorialPlayed = true;
                            UserSession.Instance.Save();

                            _sceneLoader.LoadLevel(tutorialLevel);
                        } else {
                            LockCamera(localT.targetCamera, localT.trigger);
                        }
                    } else {
                        LockCamera(localT.targetCamera, localT.trigger);
                    }
                };
            }
        });
    }

    public override void Leave() {
        ButtonFacebook.ButtonA.OnReleased = null;

        NGUITools.SetActive(_closeButton.gameObject, true);
        StopAllCoroutines();
        foreach (var t in locations) {
            t.collider.OnReleased = null;
        }

        SpringOut(mainMenu, () => {

        });
    }

    public void GoBack(GameObject go) {
        // Fires Return, which leaves the current location's controller and enters Main. It also
        // tweens back to the starting pose.
        LockCamera(cameraMain, Trigger.Return);
        foreach (var t in locations) {
            if (t.anim != null) {
                t.anim.Play();
                t.anim[t.anim.clip.name].normalizedTime = 0;
                // Speed 0 after rewinding holds each animation at its first frame.
                t.anim[t.anim.clip.name].normalizedSpeed = 0f;
            }
        }
    }

    void LockCamera(Camera target, Trigger onComplete) {
        const float time = 0.5f;
        // The trigger is fired before the tween starts, so state exit and entry run immediately.
        // Stateless throws if the current state does not permit the trigger. Both tweens last 0.5
        // seconds with QuadOut easing.
        _stateMachine.Fire(onComplete);
        Go.to(
            activeCamera,
            time,
            new GoTweenConfig()
            .floatProp("fieldOfView", target.fieldOfView)
            .setEaseType(GoEaseType.QuadOut)
            );
        Go.to(
            activeCamera.transform,
            time,
            new GoTweenConfig()
            .position(target.transform.position)
            .rotation(target.transform.rotation)
            .setEaseType(GoEaseType.QuadOut)
            .onComplete((AbstractGoTween tween) => { } )
            );
    }

    private void OnFacebookConnect() {
        if (!FacebookFacade.LoggedIn) {
            // Login is attempted only when the user is signed out, and the label is refreshed
            // whatever the result.
            FacebookFacade.Login((bool success) => {
                UpdateFBButton();
            });
        }
    }
}
