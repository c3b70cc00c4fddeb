// Stand-in for Unity's audio (UnityEngine): clips, sources and the listener store their settings
// and play state; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Seconds; a blank clip loaded from Resources is 0 long (clips aren't shipped).</summary>
        public float length { get; internal set; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        /// <summary>The play position in seconds, as last set (nothing plays here).</summary>
        public float time { get; set; }

        /// <summary>From Play until Stop.</summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
