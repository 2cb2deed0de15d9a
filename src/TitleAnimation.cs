/*
 * Runs the title sequence. Start hides the logo, gathers the child audio sources and records every
 * child's world position by name, then initialises the ad service and Google billing. The other
 * helpers play sounds, spawn prefabs, smoke and sparks, and launch a spinning shuriken whose
 * Flying coroutine moves it every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class TitleAnimation : MonoBehaviour 
{
    [SerializeField]
    private Animation animations;
    [SerializeField]
    private float speed = 20f;
    [SerializeField] 
    private GameObject shuriken;
    [SerializeField]
    private GameObject spark;
    [SerializeField]
    private GameObject smoke;
    [SerializeField]
    private Vector2 offset;
    [SerializeField]
    private int randomSeed = 10;

    [SerializeField]
    private Transform sparkCentre;

    [SerializeField]
    private GameObject logo;

    [SerializeField]
    private GameObject[] spawnables;
    /// <summary>
    /// Keyed by child transform name, including this object's own; Spawn uses it to place a prefab
    /// at the child with the same name.
    /// </summary>
    private Dictionary<string, Vector3> _spawnPositions;

    /// <summary>
    /// Plays every child source whose clip name contains the given text, ignoring case, so one call
    /// may start several sounds.
    /// </summary>
    private void PlaySound(string name)
    {
        foreach (AudioSource source in _sources)
        {
            if (source.clip.name.ToLower().Contains(name.ToLower()))
            {
                source.Play();
            }
        }
    }

    /// <summary>
    /// Matching is by case-insensitive substring. A prefab is placed at the child with exactly its
    /// name if there is one, and otherwise at its own prefab position.
    /// </summary>
    private void Spawn(string name)
    {
        foreach (GameObject obj in spawnables)
        {
            if (obj.name.ToLower().Contains(name.ToLower()))
            {
                Vector3 pos;
                if (_spawnPositions.TryGetValue(obj.name, out pos))
                {
                    Instantiate(obj, pos, Quaternion.identity);
                }
                else
                {
                    Instantiate(obj);
                }
            }
        }
    }

    private AudioSource[] _sources;
    
    private void SpawnSmoke()
    {
        // Smoke appears at the fixed world point (0, 2, -2).
        Instantiate(smoke, Vector3.up*2 - Vector3.forward*2, Quaternion.identity);
        logo.SetActive(true);
    }

    private void SpawnSpark()
    {
        Instantiate(spark, sparkCentre.position + Random.insideUnitSphere, Quaternion.identity);
    }

    private void ShootAnimation()
    {
        GameObject obj = Instantiate(shuriken, Vector3.zero, Quaternion.identity) as GameObject;
        StartCoroutine(Flying(obj));
    }

    private void PlayAnimation(string animationName)
    {
        if (animations[animationName] != null)
        {
            animations.Play(animationName);
        }
    }

    private IEnumerator Flying(GameObject shuriken)
    {
        // Reseeding with a rising value gives each shot a different sideways drift, but the same
        // series on every run: the first shot uses seed 10, the next 11.
        Random.seed = randomSeed++;
        float direction = Random.Range(-offset.x, offset.x);

        // Moves along local axes at speed units per second toward -z, with a constant sideways and
        // upward drift, and spins 360 degrees a second until the coroutine is stopped.
        while (true)
        {
            shuriken.transform.Translate(direction * Time.deltaTime, offset.y * Time.deltaTime, -speed * Time.deltaTime);
            shuriken.transform.Rotate(shuriken.transform.up, 360 * Time.deltaTime);

            yield return null;
        }
    }


    private void Start()
    {
        logo.SetActive(false);
        _sources = GetComponentsInChildren<AudioSource>(true);

        _spawnPositions = new Dictionary<string, Vector3>();

        Transform[] t = GetComponentsInChildren<Transform>(true);
        foreach (Transform temp in t)
        {
            // Dictionary.Add throws on a repeated key, so every child name under this object must
            // be unique.
            _spawnPositions.Add(temp.name, temp.position);
        }

        ChartBoostService.Init();

        // Replace this with your own key that you get from https://play.google.com/apps/publish app->services and ads->Licensing and in-app billing.
        string key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

        GoogleIAB.init( key );
    }
}
