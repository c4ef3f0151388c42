/*
 * Plays sound effects and music through two AudioSources that are added to this object the first
 * time each is needed. One source serves effects and the other serves looping music. Clips are
 * cached by name. Volumes come from the PlayerPrefs keys "SoundVolume" and "MusicVolume", both
 * defaulting to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class SoundManager : SingletonManager<SoundManager>
    {
        private AudioSource soundSource;
        private AudioSource musicSource;
        private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        public void PlaySound(string soundName, Vector3 position = default(Vector3))
        {
            // All effects share one source, so a new sound replaces whatever effect was still
            // playing.
            AudioSource source = Source(ref soundSource);
            source.clip = GetClip(soundName);
            source.volume = PlayerPrefs.GetFloat("SoundVolume", 1f);
            source.Play();
        }

        public void PlaySound(int soundFileId, Vector3 position)
        {
            // Finds the file by a linear search and plays the first match by its filename. When no
            // file has that id, a warning is logged.
            foreach (File file in FileManager.Instance.fileList)
            {
                if (file.Id == soundFileId)
                {
                    PlaySound(file.AwsFilename, position);
                    return;
                }
            }
            Debug.LogWarning("No sound file " + soundFileId);
        }

        public void PlayMusic(string musicName)
        {
            AudioSource source = Source(ref musicSource);
            source.clip = GetClip(musicName);
            source.loop = true;
            source.volume = PlayerPrefs.GetFloat("MusicVolume", 1f);
            source.Play();
        }

        /// <summary>
        /// Creates the music source if needed. The new volume is not saved to PlayerPrefs, so the
        /// next PlayMusic goes back to the stored volume.
        /// </summary>
        public void SetCurrentMusicSourceVolume(float volume)
        {
            Source(ref musicSource).volume = volume;
        }

        /// <summary>
        /// Unity's bool check on a component is also false for one that has been destroyed, so a
        /// missing or destroyed source is replaced, and ref writes the new source back to the
        /// caller's field.
        /// </summary>
        private AudioSource Source(ref AudioSource source)
        {
            if (!source)
                source = gameObject.AddComponent<AudioSource>();
            return source;
        }

        private AudioClip GetClip(string clipName)
        {
            AudioClip clip;
            // The first request for a name creates and stores the clip, and later requests reuse
            // it.
            if (!clips.TryGetValue(clipName, out clip))
                clips[clipName] = clip = new AudioClip(clipName);
            return clip;
        }
    }
}
