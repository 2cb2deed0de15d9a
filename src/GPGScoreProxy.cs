/*
 * Adapts a GPGScore to Unity's IScore by forwarding leaderboard id, value, formatted value, player
 * id and rank to the wrapped object, narrowing numeric types where needed. Reporting through this
 * adapter throws NotSupportedException.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityAdapter;

public class GPGScoreProxy : IScore
{
    public GPGScoreProxy(GPGScore gpgScore)
    {
        _gpgScore = gpgScore;
    }

    void IScore.ReportScore(System.Action<bool> callback)
    {
        throw new System.NotSupportedException();
    }

    string IScore.leaderboardID
    {
        get
        {
            return _gpgScore.leaderboardId;
        }

        set
        {
            _gpgScore.leaderboardId = value;
        }
    }

    long IScore.value
    {
        get
        {
            return (long)_gpgScore.value;
        }

        set
        {
            _gpgScore.value = value;
        }

    }

    System.DateTime IScore.date
    {
        // The timestamp is read as a count of DateTime ticks, which are 100-nanosecond units.
        get { return new System.DateTime((long)_gpgScore.writeTimestamp);  }
    }

    string IScore.formattedValue
    {
        get { return _gpgScore.formattedScore; }
    }

    string IScore.userID
    {
        get { return _gpgScore.playerId; }
    }

    int IScore.rank
    {
        get { return (int)_gpgScore.rank; }
    }

    /// <summary>
    /// Exposes the wrapped object for callers that need fields IScore lacks, such as formattedRank
    /// and displayName.
    /// </summary>
    public GPGScore GPGScore
    {
        get
        {
            return _gpgScore;
        }
    }
    GPGScore _gpgScore;
}
