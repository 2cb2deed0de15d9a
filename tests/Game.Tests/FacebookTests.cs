/*
 * Tests for the Facebook sign-in button, the share reward, the rating link, score posting to the
 * friends board and the friend-ahead alert. Friends and their scores are added directly with
 * FB.AddFriend.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FacebookTests
{
    [Fact]
    public void TheFacebookButtonSignsInAndRelabelsItself()
    {
        Session.StartAtMenu();

        Assert.Contains("Main Menu/Facebook/Label: Signed in", Session.Run("press Facebook", "wait 1", "show"));
        Assert.True(FacebookFacade.LoggedIn);
    }

    [Fact]
    public void SharingTheStatsCardPostsAPhotoAndGivesCoinsOnlyTheFirstTime()
    {
        Session.StartAtMenu();

        // The first share grants 100 coins and sets hasShared.
        string shared = Session.Run("press Shop", "wait 1", "press Social", "wait 0.5", "press Share", "wait 2", "show");
        Assert.Contains("Container/Message: Thanks for sharing. Here is 100 coins!", shared);
        Assert.Contains("Social Panel/Shared: Shared, thanks!", shared);
        Assert.Equal(100, UserSession.Instance.GameState.coins);
        Assert.True(UserSession.Instance.GameState.hasShared);

        // A second share from the Scores stats card must leave coins at 100.
        Session.Run("press OK", "press Close", "wait 1", "press Scores", "wait 1", "press Stats", "press Stats(Clone)/Share", "wait 2");
        Assert.Equal(100, UserSession.Instance.GameState.coins);
    }

    [Fact]
    public void RatingOpensTheStorePageAndMarksItDone()
    {
        Session.StartAtMenu();

        // Rating must open the store URL, set hasRated and drop the Rate label from the panel.
        string rated = Session.Run("press Shop", "wait 1", "press Social", "wait 0.5", "press Rate", "wait 1");
        Assert.Contains("OpenURL market://details?id=com.example.ninja", rated);
        Assert.True(UserSession.Instance.GameState.hasRated);
        Assert.DoesNotContain("Social Panel/Rate/Label", Session.Run("show"));
    }

    [Fact]
    public void AChaosScorePostedAfterAskingShowsOnTheFacebookBoard()
    {
        Session.StartLevel("Chaos 2", extraLife: 100f);
        FB.AddFriend("2000", "Kim", 5000);
        Session.Run("wait 4");
        // FinishLose ends the round at once. The score is read after the prompt and before Yes
        // posts it.
        Session.Run(() => Session.Manager.GameFlow.StateMachine.Fire(GameFlow.Trigger.FinishLose));
        Assert.Contains("Container/Message: Compete in the Facebook leaderboards?", Session.Run("wait 3", "show"));
        int score = GameParameters.Instance.outParameters.scoreGet;
        Session.Run("press Yes", "wait 1");
        Assert.True(UserSession.Instance.GameState.askedToShare);

        // The friends board lists by score: the added friend at 5000 comes first and the player
        // second, with the score in thousands format.
        string board = Session.Run("press Menu", "wait 3", "press Close", "wait 1", "press Scores", "wait 1", "press Leaderboards", "press Friends", "wait 1", "show");
        Assert.Contains("Score Item(Clone)/Name: 1. Kim", board);
        Assert.Contains("Score Item(Clone)/Name: 2. Player", board);
        Assert.Contains(string.Format("Score Item(Clone)/Score: {0:n0}", score), board);
    }

    [Fact]
    public void TheMenuAlertsThePlayerToAFriendJustAhead()
    {
        Session.Start();
        FB.Login("publish_actions");
        // The player's 4200 is posted before the friends are added. The alert names the nearest
        // friend ahead, 5000 - 4200 = 800, not the one at 9000.
        FB.API("me/scores", Facebook.HttpMethod.POST, null, new Dictionary<string, string> { { "score", "4200" } });
        FB.AddFriend("2000", "Kim", 5000);
        FB.AddFriend("3000", "Lee", 9000);

        Assert.Contains("Panel Alert(Clone)/Message: Kim is 800 points ahead!", Session.Run("wait 6", "show"));
    }
}
