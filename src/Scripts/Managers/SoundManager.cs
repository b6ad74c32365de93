/*
 * Plays sounds through AudioSources, and Instance refers to whichever SoundManager ran Awake last.
 * Awake must run before the other methods, because it adds the music and loop sources to this
 * object. Music loops on its own source, while PlaySound uses the target's first live AudioSource
 * or adds one.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    AudioSource musicSource;
    AudioSource loopSource;

    void Awake()
    {
        Instance = this;
        musicSource = gameObject.AddComponent<AudioSource>();
        loopSource = gameObject.AddComponent<AudioSource>();
    }

    // Plays the named clip once at the given object.
    public void PlaySound(string name, GameObject target)
    {
        AudioSource source = target.GetComponent<AudioSource>();
        if (source == null)
            source = target.AddComponent<AudioSource>();
        // Resources.Load returns null for a name it cannot find, which leaves the source without a
        // clip.
        source.clip = Resources.Load<AudioClip>(name);
        source.loop = false;
        source.Play();
    }

    public void PlayMusic(string name, float volume)
    {
        musicSource.clip = Resources.Load<AudioClip>(name);
        musicSource.loop = true;
        musicSource.volume = volume;
        musicSource.Play();
    }

    public void UpdateMusicPitch(float pitch)
    {
        musicSource.pitch = pitch;
    }

    // Stops the looped sound effect; the music goes on.
    public void StopLoopedSound()
    {
        loopSource.Stop();
    }

    public bool GetMusicState()
    {
        return musicSource.isPlaying;
    }

    public void StopMusic()
    {
        musicSource.Stop();
    }
}
