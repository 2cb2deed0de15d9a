/*
 * Shows a purchase popup: PlayPurchaseAnimation sets the sprite and label, activates the object
 * and starts Purchase. Purchase plays the Animation, waits frame by frame until it stops, then
 * hides the object again.
 */
using System.Collections;

using UnityEngine;

public class PurchaseAnimation : MonoBehaviour
{
    public UISprite sprite;
    public UILabel label;
    public Animation spriteAnimation;

    public void PlayPurchaseAnimation(string description, string spriteName)
    {
        sprite.spriteName = spriteName;
        label.text = description;

        NGUITools.SetActive(gameObject, true);
        StartCoroutine(Purchase());
    }

    public IEnumerator Purchase() 
    {
        NGUITools.SetActive(gameObject, true);
        spriteAnimation.Play();
        
        while(spriteAnimation.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        NGUITools.SetActive(gameObject, false);
    }
}
