/*
 * Runs a timed invincibility window for the player object. GoInvincible, which must be started as
 * a coroutine, flags the player and blinks its renderers through Flash. It also turns off Player
 * versus Weapon Enemy layer collisions for invincibleTime seconds, then restores everything.
 */
using UnityEngine;
using System.Collections;

public class Invincible : MonoBehaviour
{
    public float invincibleTime = 3f;
    public float flashTime = 0.1f;

    public bool isInvincible = false;
    public GameObject playerGO;

    Renderer[] _renders;
    Collider _collider;
    Player _player;

    public void ResetState()
    {
        // Clearing the caches makes the next GoInvincible fetch components from playerGO again.
        _collider = null;
        _renders = null;
        _player = null;
    }

    public IEnumerator GoInvincible()
    {
        if (_collider == null)
        {
            _collider = playerGO.GetComponent<Collider>();
        }

        if (_renders == null)
        {
            _renders = playerGO.GetComponentsInChildren<Renderer>();
        }

        if (_player == null)
        {
            _player = playerGO.GetComponent<Player>();
        }


        isInvincible = true;

        // Flash is started by name so that StopCoroutine("Flash") below can halt it.
        StartCoroutine("Flash");
        SetCollision(true);
        _player.invincible = true;

        yield return new WaitForSeconds(invincibleTime);

        SetCollision(false);
        _player.invincible = false;
        StopCoroutine("Flash");

        // Flash may stop mid-blink with renderers turned off, so all of them are re-enabled here.
        foreach (var render in _renders)
        {
            if (render != null)
            {
                render.enabled = true;
            }
        }

        isInvincible = false;

        yield return null;
    }

    void OnDestroy()
    {
        // Ignoring layer collisions is global physics state, so it is undone here in case the
        // window is cut short.
        SetCollision(false);
    }

    IEnumerator Flash()
    {
        while (true)
        {
            foreach (var render in _renders)
            {
                if (render != null)
                {
                    render.enabled = !render.enabled;
                }
            }

            yield return new WaitForSeconds(flashTime);
        }
    }

    void SetCollision(bool state)
    {
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Weapon Enemy"), state);
    }
}
