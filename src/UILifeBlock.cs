/*
 * Enables the first life sprites and hides the rest; for example, life 2 with four blocks shows
 * blocks 0 and 1, and zero or less hides all.
 */
using UnityEngine;

public class UILifeBlock : MonoBehaviour
{
    public UISprite[] lifeBlocks;

    public void SetLife(int life)
    {
        int count = 0;
        foreach (UISprite sp in lifeBlocks)
        {
            sp.enabled = (count < life) ? true : false;
            count++;
        }   
    }
}
