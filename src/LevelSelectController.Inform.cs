using UnityEngine;
using System.Collections;

public partial class LevelSelectController
{
    /// <summary>
    /// Tells the player which levels this visit unlocked and waits until the panel is closed;
    /// does nothing when none were unlocked.
    /// </summary>
    IEnumerator InformNewlyUnlockLevels()
    {
        if (newlyUnlockLevels == null || newlyUnlockLevels.Count == 0)
        {
            yield break;
        }

        bool closed = false;
        ConfirmPanel.Instance.ShowConfirm(string.Format(menuText.congraulationLevelUnlockText, string.Join(", ", newlyUnlockLevels.ToArray())), () => { closed = true; }, menuText.closeText);

        while (!closed)
        {
            yield return null;
        }
    }
}
