/*
 * Plays one background track, chosen at random in Start from BGMList, loaded from the Resources
 * Music folder and looped. Stop remembers the playback position and destroys the AudioSource. Play
 * creates a new source that resumes from that position, which lets music stop on application pause
 * and continue on resume. Each Play registers a callback so mute follows the music option.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour 
{
    [SerializeField]
    private BGMList bgmList;

    /// <summary>
    /// Reads and writes the current AudioSource, so it needs Play to have run.
    /// </summary>
    public float Pitch
    {
        get
        {
            return _audioSource.pitch;
        }

        set
        {
            _audioSource.pitch = value;
        }
    }

    private AudioSource _audioSource;

    private int _randomIndex = 0;

    private float _currentPosition = 0;

    private bool _wasPaused = false;

    public void Play()
    {
        // Play adds a new AudioSource each time and Stop destroys it, so the two calls pair up.
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.clip = Resources.Load(string.Concat("Music/", bgmList.bkgMusics[_randomIndex])) as AudioClip;
        _audioSource.bypassEffects = true;
        _audioSource.loop = true;
        _audioSource.Play();
        // Setting time after Play resumes at the saved position, which is 0 on the first Play.
        _audioSource.time = _currentPosition;
        AudioOption.onMusicSet = delegate (bool state)
        {
            if (_audioSource != null)
                _audioSource.mute = !state;
        };
        _audioSource.mute = !AudioOption.musicOn;
    }

    public void Stop()
    {
        // Does nothing before the first Play or after the source is gone.
        if (_audioSource == null) return;
        _currentPosition = _audioSource.time;
        _audioSource.Stop();
        Destroy(_audioSource);
        Resources.UnloadUnusedAssets();
    }

    void OnDestroy()
    {
        Destroy(_audioSource);
        Resources.UnloadUnusedAssets();
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            _wasPaused = true;
            Stop();
        }
        else
        {
            // Resumes only if music was stopped by a pause in this component.
            if (_wasPaused)
            {
                _wasPaused = false;
                Play();
            }
        }
    }

    void Start()
    {
        _randomIndex = Random.Range(0, bgmList.bkgMusics.Length);
        Play();
    }
}
