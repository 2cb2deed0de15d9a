/*
 * Checks that SetScore keeps one list of ten scores across all levels, highest first, and drops a
 * lower eleventh score.
 */
using Xunit;

public class GameStateTests
{
    [Fact]
    public void SetScoreKeepsTheTenHighestOfAllLevelsHighestFirst()
    {
        var state = new GameState();
        for (int i = 1; i <= 10; i++)
        {
            state.SetScore(i % 2 == 0 ? "Forest" : "Snow", i * 100);
        }

        state.SetScore("Forest", 50);

        Assert.Equal(10, state.TopScores.Count);
        Assert.Equal(1000, state.TopScores[0].score);
        Assert.Equal(100, state.TopScores[9].score);
        Assert.DoesNotContain(state.TopScores, r => r.score == 50);
    }
}
