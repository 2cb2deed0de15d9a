using UnityEngine;
using System.Collections.Generic;

public class SocialScoreRanking : MonoBehaviour
{
    [SerializeField]
    private GenericObject[] scoreViews;
    [SerializeField]
    private UILabel scoreStatus;
    [SerializeField]
    private LevelItemDescription survivalLevels;
    [SerializeField]
    private GenericObject buttonFacebook;
    [HideInInspector]
    public bool postScoreMode = true;
    enum State
    {
        Facebook,
        GameCenter,
        Local,
        None
    }

    State _lastState = State.Local;

    private void PostScoreAndLoad()
    {
        if (_cachedScore != -1)
        {
            Debug.Log("Trying to post FB score " + _cachedScore);
            FacebookFacade.PostScore(_cachedScore, successPost =>
            {
                if (successPost == true)
                {
                    _cachedScore = -1;
                }
                else
                {
                    ConfirmPanel.Instance.ShowConfirm("Sorry, can't post your score.", () => { }, "OK");
                }
                if (_lastState == State.Facebook)
                {
                    LoadFacebookScores();
                }
            });
        }
        else if (_lastState == State.Facebook)
        {
            LoadFacebookScores();
        }
    }

    int _cachedScore = -1;

    private bool _showFacebookWriteWarning = false;

    private void Awake()
    {
        this.Hide();
        buttonFacebook.gameObject.SetActive(false);
        buttonFacebook.ButtonA.OnReleased = () =>
        {
            buttonFacebook.collider.enabled = false;
            FacebookFacade.Login(connected =>
            {
                if (connected == true)
                {
                    buttonFacebook.gameObject.SetActive(false);
                    scoreStatus.text = string.Empty;
                    LoadFacebookScores();
                }
                else
                {
                    buttonFacebook.collider.enabled = true;
                    scoreStatus.text = "Sorry, couldn't connect to Facebook.";
                }
            });
        };
        this.LoadScores();
    }

    private void Hide()
    {
        buttonFacebook.gameObject.SetActive(false);
        foreach (var item in scoreViews)
        {
            item.Texture.gameObject.SetActive(false);
            item.Sprite.gameObject.SetActive(false);
            item.gameObject.SetActive(false);
        }
        scoreStatus.gameObject.SetActive(true);
    }

    public void PostScore(int score)
    {
        _cachedScore = Mathf.Max(_cachedScore, score);
        GameCentreManager.ReportAchievements(Achievements.Instance, () => { });

        GameCentreManager.ReportScore(GameParameters.Instance.outParameters.scoreGet, () => { });

        this.scoreStatus.text = "Loading latest scores";

        FacebookFacade.CurrentPermissions((canRead, canWrite) =>
        {
            if (canWrite == true)
            {
                PostScoreAndLoad();
            }
            else if (UserSession.Instance.GameState.askedToShare == false)
            {
                UserSession.Instance.GameState.askedToShare = true;
                // ask user.
                ConfirmPanel.Instance.ShowChoice(true, "Compete in the Facebook leaderboards?",
                    () =>
                    {
                        if (canRead == true)
                        {
                            PostScoreAndLoad();
                        }
                        else
                        {
                            FacebookFacade.Login(loginSuccess =>
                            {
                                if (loginSuccess == true)
                                {
                                    PostScoreAndLoad();
                                }
                                else
                                {
                                    this.LoadScores();
                                }
                            });
                        }
                    }, "Yes", "No");
            }
            else
            {
                this.LoadScores();
            }
        }, useCached: false);
    }

    public void LoadScores()
    {
        switch (_lastState)
        {
            case State.None:
                OnLocalScores();
                break;
            case State.Facebook:
                OnFacebookScores();
                break;
            case State.GameCenter:
                OnGameCenterScores();
                break;
            case State.Local:
                OnLocalScores();
                break;
        }
    }

    void OnGameCenterScores()
    {
        Hide();
        _lastState = State.GameCenter;
        this.scoreStatus.text = "Loading latest scores";
        this.LoadGameCenterScores();
    }

    private void OnFacebookScores()
    {
        Hide();
        _lastState = State.Facebook;
        if (FacebookFacade.LoggedIn == true)
        {
            this.scoreStatus.text = "Loading latest scores";
            this.LoadFacebookScores();
        }
        else
        {
            this.scoreStatus.text = "Connect to Facebook.";
            buttonFacebook.collider.enabled = true;
            buttonFacebook.gameObject.SetActive(true);
        }
    }

    private void OnLocalScores()
    {
        Hide();
        _lastState = State.Local;

        List<GameState.ScoreRecord> localScore = new List<GameState.ScoreRecord>(UserSession.Instance.GameState.TopScores);
        localScore.RemoveAll(obj => survivalLevels.GetLevelDescription(obj.levelName) == null);
        if (localScore == null || localScore.Count == 0)
        {
            this.scoreStatus.text = "No scores";
        }
        else
        {
            localScore.Sort((x, y) => y.score.CompareTo(x.score));
            int count = Mathf.Min(localScore.Count, scoreViews.Length);
            this.scoreStatus.gameObject.SetActive(false);
            for (int i = 0; i < count; i++)
            {
                this.scoreViews[i].Sprite.gameObject.SetActive(true);
                this.scoreViews[i].Texture.gameObject.SetActive(false);
                this.scoreViews[i].Label.text = string.Format("{0:n0}\n{1}", localScore[i].score, survivalLevels.GetLevelDescription(localScore[i].levelName).displayName);
                this.scoreViews[i].gameObject.SetActive(true);
            }
        }
    }

    string LocalPlayerId
    {
        get
        {
#if UNITY_IOS
			return UnityEngine.Social.localUser.id;
#elif UNITY_ANDROID
			return PlayGameServices.getLocalPlayerInfo().playerId;
#else

            return UnityEngine.Social.localUser.id;
#endif
        }
    }

    private void LoadGameCenterScores()
    {
        GameCentreManager.LoadScores((success, scores) =>
        {
            if (_lastState != State.GameCenter) return;

            if (success == true)
            {
                int index = System.Array.FindIndex(scores, score => score.userID == LocalPlayerId);
                if (index != -1)
                {
                    this.scoreStatus.gameObject.SetActive(false);
                    int firstUpperIndex = this.scoreViews.Length - 1;
                    int i = Mathf.Min(index, firstUpperIndex);
                    int j = index;
                    for (; i >= 0; --i)
                    {
                        this.scoreViews[i].Sprite.gameObject.SetActive(true);
                        this.scoreViews[i].Texture.gameObject.SetActive(false);
                        var playInfo = scores[j] as GPGScoreProxy;
                        this.scoreViews[i].Label.text = string.Format("{0}. {1:n0}\n{2}", playInfo.GPGScore.formattedRank, playInfo.GPGScore.value, playInfo.GPGScore.displayName);
                        if (scores[j].userID == this.LocalPlayerId)
                        {
                            this.scoreViews[i].Label.color = Color.red;
                        }
                        else
                        {
                            this.scoreViews[i].Label.color = Color.white;
                        }
                        this.scoreViews[i].gameObject.SetActive(true);
                        --j;
                    }

                    j = i = (index + 1);

                    int upperBound = Mathf.Min(this.scoreViews.Length, scores.Length);
                    while (j < upperBound)
                    {
                        this.scoreViews[i].Sprite.gameObject.SetActive(true);
                        this.scoreViews[i].Texture.gameObject.SetActive(false);
                        var playInfo = scores[j] as GPGScoreProxy;
                        this.scoreViews[i].Label.text = string.Format("{0}. {1:n0}\n{2}", playInfo.GPGScore.formattedRank, playInfo.GPGScore.value, playInfo.GPGScore.displayName);
                        if (scores[j].userID == UnityEngine.Social.localUser.id)
                        {
                            this.scoreViews[i].Label.color = Color.red;
                        }
                        else
                        {
                            this.scoreViews[i].Label.color = Color.white;
                        }
                        this.scoreViews[i].gameObject.SetActive(true);
                        ++j;
                        ++i;
                    }

                }
                else
                {
                    this.scoreStatus.text = "No scores";
                }
            }
            else
            {
                this.scoreStatus.text = "Please sign in.";
            }
        });
    }

    private void ProcessFacebookScores(List<Dictionary<string, object>> allScores, string userID)
    {
        int index = allScores.FindIndex(item =>
        {
            var userInfo = item["user"] as Dictionary<string, object>;
            string id = userInfo["id"] as string;
            return id == userID;
        });
        if (index != -1)
        {
            this.scoreStatus.gameObject.SetActive(false);
            int firstUpperIndex = this.scoreViews.Length - 1;
            int i = Mathf.Min(index, firstUpperIndex);
            int j = index;
            for (; i >= 0; --i)
            {
                this.LoadScoreInfo((j + 1), allScores[j], this.scoreViews[i], userID);
                --j;
            }

            j = i = (index + 1);

            int upperBound = Mathf.Min(this.scoreViews.Length, allScores.Count);
            while (j < upperBound)
            {
                this.LoadScoreInfo((j + 1), allScores[j], this.scoreViews[i], userID);
                ++j;
                ++i;
            }
        }
        else
        {
            this.scoreStatus.text = "No scores";
        }
    }

    private void LoadFacebookScores()
    {
        FacebookFacade.GetScores((success, list, userID) =>
        {
            if (_lastState != State.Facebook) return;

            if (success == true)
            {
                ProcessFacebookScores(list, userID);
            }
            else
            {
                this.scoreStatus.text = "Sorry couldn't get the latest Facebook scores.";
            }
        });

    }

    private void LoadScoreInfo(int rank, Dictionary<string, object> scoreData, GenericObject scoreDisplay, string userID)
    {
        string score = string.Format("{0:n0}", int.Parse(scoreData["score"].ToString()));
        var userInfo = scoreData["user"] as Dictionary<string, object>;
        string id = userInfo["id"] as string;
        string name = userInfo["name"] as string;

        scoreDisplay.Label.text = string.Format("{0}. {1}\n{2}", rank, score, name);
        if (userID == id)
        {
            scoreDisplay.Label.color = Color.red;
        }
        else
        {
            scoreDisplay.Label.color = Color.white;
        }
        if (FacebookFacade.picCache.ContainsKey(id))
        {
            scoreDisplay.Texture.gameObject.SetActive(true);
            scoreDisplay.Texture.mainTexture = FacebookFacade.picCache[id];
        }
        else
        {
            FacebookFacade.GetPicForID(id, tex =>
            {
                FacebookFacade.picCache.Add(id, tex);
                if (scoreDisplay != null && scoreDisplay.Texture != null)
                {
                    scoreDisplay.Texture.gameObject.SetActive(true);
                    scoreDisplay.Texture.mainTexture = tex;
                }
            });
        }
        scoreDisplay.gameObject.SetActive(true);
    }
}
