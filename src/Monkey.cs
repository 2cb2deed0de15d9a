/*
 * Holds the monkey's renderers and hand, and forwards ThrowBanana to its spawner's Throw.
 */
using UnityEngine;

public class Monkey : MonoBehaviour {

    public Renderer render;
    public Transform throwHand;
    public MonkeySpawner monkeySpawner;

    public Renderer renderBanana;

    public void ThrowBanana()
    {
        monkeySpawner.Throw();
    }
}
