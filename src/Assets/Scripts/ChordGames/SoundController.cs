using UnityEngine;

// The chord games' sounds: the background loop and the click, fail and ready effects.
public class SoundController : MonoBehaviour
{
    public enum Sounds { GoodCLick, Fail, Ready }

    public AudioSource music;
    public AudioSource effects;
    public AudioClip[] clips;

    /// <summary>
    /// clips is indexed by enum value, so it must be ordered GoodCLick, Fail, Ready.
    /// </summary>
    public void PlayOneShot(Sounds sound) { effects.PlayOneShot(clips[(int)sound]); }

    public void Play() { music.Play(); }

    public void Stop() { music.Stop(); }

    public void Pause() { music.Pause(); }

    public bool IsPlaying() { return music.isPlaying; }
}
