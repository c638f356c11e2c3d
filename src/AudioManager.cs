using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the named sounds of the current scene while effects are on, and the music while it is on.
/// One instance is kept across scenes.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public delegate void MethodOnStarted();
    public event MethodOnStarted OnStarted;

    public static AudioManager instance;
    public AudioClip music;

    private List<Sound> sounds = new List<Sound>();
    private AudioSource sfxSource;
    private AudioSource musicSource;
    private bool isSfxOn = true;

    void Awake()
    {
        // The first instance survives scene loads, and any later duplicate destroys itself.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
        sfxSource = gameObject.AddComponent<AudioSource>();
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.clip = music;
        musicSource.loop = true;
    }

    void Start()
    {
        StartCoroutine(WaitStarted());
    }

    /// <summary>
    /// OnStarted fires a frame later, after every Start of the scene has run.
    /// </summary>
    IEnumerator WaitStarted()
    {
        yield return null;
        if (OnStarted != null)
        {
            OnStarted();
        }
    }

    public void AddSounds(List<Sound> list)
    {
        if (list != null)
        {
            sounds.AddRange(list);
        }
    }

    public void ClearSounds()
    {
        sounds.Clear();
    }

    public void PlaySound(string name)
    {
        Sound sound = sounds.Find(s => s.name == name);
        if (isSfxOn && sound != null)
        {
            sfxSource.clip = sound.clip;
            sfxSource.Play();
        }
    }

    public void SfxSwitch(bool flag)
    {
        isSfxOn = flag;
    }

    public void MusicSwitch(bool flag)
    {
        if (flag && !musicSource.isPlaying)
        {
            musicSource.Play();
        }
        else if (!flag)
        {
            musicSource.Stop();
        }
    }
}
