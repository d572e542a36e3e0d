// Stands in for Unity's audio, which no package registry serves: a clip holds its samples, and a
// source plays for the clip's length over its pitch in game time, printing a line where the
// speakers would sound.
using System;

namespace UnityEngine;

public class AudioClip : Object
{
    float[] data; // Channels interleaved
    public int frequency { get; private set; }
    public int channels { get; private set; }
    public float length => (float)data.Length / channels / frequency;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

    /// <summary>
    /// Offsets count sample frames; data holds the frames' channels interleaved.
    /// </summary>
    public void GetData(float[] data, int offsetSamples) =>
        Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));

    public void SetData(float[] data, int offsetSamples) =>
        Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
}

public class AudioSource : Component
{
    public AudioClip clip;
    public float pitch = 1f;
    float stopTime;

    public bool isPlaying => PlayerLoop.time < stopTime;

    public void Play()
    {
        stopTime = PlayerLoop.time + clip.length / pitch;
        Console.WriteLine($"{gameObject.name} plays {clip.name} at pitch {pitch:0.00}");
    }

    public void Stop() => stopTime = PlayerLoop.time;
}
