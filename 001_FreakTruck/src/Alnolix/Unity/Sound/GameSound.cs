using UnityEngine;
using Alnolix.Unity.Core;

namespace Alnolix.Unity.Sound
{
    /// <summary>
    /// Handle of one playing clip, created only by Play. Its play time is counted from the engine's
    /// unscaled clock times the pitch, as audio runs regardless of Time.timeScale, and it stands
    /// still while AudioListener.pause is set.
    /// </summary>
    public class GameSound : BaseObject
    {
        public delegate void CompleteSound(GameSound gameSound, float timeOffset);
        public delegate void DestroySound(GameSound gameSound, bool atEndOfSound, float timeOffset);

        /// <summary>
        /// Called each time the clip reaches its end, or once when the loop time runs out. The
        /// offset is how far playback went past that end in the last update.
        /// </summary>
        public CompleteSound onSoundComplete;
        /// <summary>
        /// Called once when the sound goes away; atEndOfSound is true only when it ended by itself
        /// and false for DestroyGameSound or the object being destroyed.
        /// </summary>
        public DestroySound onSoundDestroy;

        AudioSource audioSource;
        float loopTime;
        float playTime;
        float timePosition;
        int beginFrame;
        bool isDestroyed;

        /// <summary>
        /// Set to destroy the GameObject (and the AudioSource) along with the sound.
        /// </summary>
        public bool OwnGameObject { get; set; }
        /// <summary>
        /// Set to destroy the AudioSource along with the sound.
        /// </summary>
        public bool OwnAudioSource { get; set; }

        public AudioSource AudioSrc { get { return audioSource; } }

        /// <summary>
        /// The given loop time, or the clip's length for a sound played once or looped forever.
        /// </summary>
        public float LoopTime { get { return loopTime > 0 ? loopTime : ClipLength; } }

        public float volume
        {
            get { return audioSource.volume; }
            set { audioSource.volume = value; }
        }

        public float pitch
        {
            get { return audioSource.pitch; }
            set { audioSource.pitch = value; }
        }

        float ClipLength { get { return audioSource.clip != null ? audioSource.clip.length : 0f; } }

        /// <summary>
        /// Plays the clip on a new GameObject, which the sound owns. loopTime: 0 plays once, -1
        /// loops until DestroyGameSound, a positive value loops the clip for that many seconds.
        /// </summary>
        public static GameSound Play(AudioClip clip, float volume, float pitch, float loopTime)
        {
            GameObject soundObject = new GameObject("GameSound");
            AudioSource source = soundObject.AddComponent<AudioSource>();
            GameSound sound = soundObject.AddComponent<GameSound>();
            sound.OwnGameObject = true;
            sound.Begin(source, clip, volume, pitch, loopTime);
            return sound;
        }

        /// <summary>
        /// Plays the clip on a new AudioSource added to target, which the sound owns.
        /// </summary>
        public static GameSound Play(GameObject target, AudioClip clip, float volume, float pitch, float loopTime)
        {
            AudioSource source = target.AddComponent<AudioSource>();
            GameSound sound = target.AddComponent<GameSound>();
            sound.OwnAudioSource = true;
            sound.Begin(source, clip, volume, pitch, loopTime);
            return sound;
        }

        /// <summary>
        /// Plays the clip on the given AudioSource; the source and its object stay unless
        /// OwnAudioSource or OwnGameObject is set.
        /// </summary>
        public static GameSound Play(AudioSource source, AudioClip clip, float volume, float pitch, float loopTime = 0)
        {
            GameSound sound = source.gameObject.AddComponent<GameSound>();
            sound.Begin(source, clip, volume, pitch, loopTime);
            return sound;
        }

        void Begin(AudioSource source, AudioClip clip, float volume, float pitch, float loopTime)
        {
            audioSource = source;
            this.loopTime = loopTime;
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.loop = loopTime != 0;
            source.Play();
            beginFrame = Time.frameCount;

            UpdateManager.Current.RegisterUpdate(this);
            updateEnable = true;
        }

        public void SetTimePosition(float time)
        {
            timePosition = time;
            audioSource.time = time;
        }

        public override void OnUpdate()
        {
            // A sound begun during this frame's updates has not played yet.
            if (isDestroyed || AudioListener.pause || Time.frameCount == beginFrame)
                return;

            float deltaTime = Time.unscaledDeltaTime;
            playTime += deltaTime;
            timePosition += deltaTime * pitch;
            float length = ClipLength;

            if (loopTime > 0)
            {
                if (length > 0 && timePosition >= length)
                    timePosition %= length;

                if (playTime >= loopTime)
                    EndOfSound(playTime - loopTime);
            }
            else if (timePosition >= length)
            {
                float timeOffset = timePosition - length;
                if (loopTime < 0)
                {
                    // Keeps looping; the handler may destroy this sound to chain the next clip.
                    timePosition = length > 0 ? timeOffset % length : 0f;
                    if (onSoundComplete != null)
                        onSoundComplete(this, timeOffset);
                }
                else
                {
                    EndOfSound(timeOffset);
                }
            }
        }

        void EndOfSound(float timeOffset)
        {
            if (onSoundComplete != null)
                onSoundComplete(this, timeOffset);

            Release(true, timeOffset);
        }

        /// <summary>
        /// Stops the sound and destroys it with what it owns; later calls do nothing.
        /// </summary>
        public void DestroyGameSound()
        {
            Release(false, 0f);
        }

        void Release(bool atEndOfSound, float timeOffset)
        {
            if (isDestroyed)
                return;

            isDestroyed = true;
            updateEnable = false;
            // A clip played once has already stopped by itself at its end.
            if (audioSource != null && (!atEndOfSound || loopTime != 0))
                audioSource.Stop();

            if (onSoundDestroy != null)
                onSoundDestroy(this, atEndOfSound, timeOffset);

            if (OwnGameObject)
            {
                Destroy(gameObject);
            }
            else
            {
                if (OwnAudioSource && audioSource != null)
                    Destroy(audioSource);
                Destroy(this);
            }
        }

        /// <summary>
        /// A sound destroyed with its object (for example by a scene load) still reports it.
        /// </summary>
        void OnDestroy()
        {
            if (isDestroyed)
                return;

            isDestroyed = true;
            if (onSoundDestroy != null)
                onSoundDestroy(this, false, 0f);
        }
    }
}
