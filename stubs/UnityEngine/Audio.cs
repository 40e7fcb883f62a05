// Stand-in for Unity's AudioClip and AudioSource: nothing is heard; PlayOneShot records the clips played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip()
        {
        }

        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private float m_Volume = 1f;

        public float volume { get { return m_Volume; } set { m_Volume = Math.Clamp(value, 0f, 1f); } }

        // Host API: every clip played, in order.
        [field: NonSerialized] public List<AudioClip> Played { get; } = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
            }
            else if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
            }
            else
            {
                Played.Add(clip);
            }
        }
    }
}
