// Stand-in for UnityEngine.AudioClip and AudioType (Unity engine): a clip knows its length; a downloaded MP3's comes from NLayer.
using System;
using System.IO;
using NLayer;

namespace UnityEngine
{
    public enum AudioType
    {
        MPEG = 13
    }

    public class AudioClip : Object
    {
        public float length { get; }

        internal AudioClip(float length)
        {
            this.length = length;
        }

        // A silent clip of the given length, as a scene's placeholder sound.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip((float)lengthSamples / frequency) { name = name };
        }

        // Duration in seconds of MP3 bytes; 0 when they do not decode.
        internal static float Mp3Length(byte[] data)
        {
            try
            {
                using (MpegFile mp3 = new MpegFile(new MemoryStream(data)))
                {
                    return (float)mp3.Duration.TotalSeconds;
                }
            }
            catch (Exception)
            {
                return 0f;
            }
        }
    }
}
