using UnityEngine;

/// <summary>
/// One in each scene: plays each MusicType's clip on the music source, and sound effects once
/// on the source that asks for them.
/// </summary>
public class AudioController : MonoBehaviour {
    public AudioSource musicSource;
    /// <summary>One clip for each MusicType, in the enum's order.</summary>
    public AudioClip[] musics;

    public void PlayMusic(MusicType type) {
        musicSource.clip = musics[(int)type];
        musicSource.Play();
    }

    public void PlaySfx(AudioSource source, AudioClip clip) {
        source.PlayOneShot(clip);
    }
}
