using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The game runs on the stand-in's one static frame loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    const int frequency = 1000;

    /// <summary>
    /// A clip whose every sample differs, so each piece shows which stretch it holds.
    /// </summary>
    static AudioClip makeClip(string name, int frames, int channels)
    {
        AudioClip clip = AudioClip.Create(name, frames, channels, frequency, false);
        clip.SetData(samplesOf(frames * channels), 0);
        return clip;
    }

    static float[] samplesOf(int count)
    {
        return Enumerable.Range(0, count).Select(i => i / (float)count).ToArray();
    }

    static void stepUntil(Func<bool> condition)
    {
        for (int frame = 0; !condition(); frame++)
        {
            Assert.True(frame < 10000, "the condition never held");
            PlayerLoop.Step(0.02f);
        }
    }

    static List<RectTransform> blocks(AudioManager manager)
    {
        return manager.panel.children.Where(b => b.gameObject != manager.highlightBlock).OrderBy(b => b.anchoredPosition.x).ToList();
    }

    [Fact]
    public void ALevelPlaysItsClipThenSplitsItIntoOneBlockAPiece()
    {
        int frames = 400, channels = 2;
        AudioClip laugh = makeClip("laugh", frames, channels);
        AudioManager manager = Program.BuildScene(new[] { 4 }, new[] { laugh });

        PlayerLoop.Step(0.02f);
        Assert.Equal("LISTEN CLOSE", manager.label.text);
        Assert.Same(laugh, manager.clipAudioSource.clip);
        Assert.True(manager.clipAudioSource.isPlaying);
        stepUntil(() => manager.label.text == "DECONSTRUCTING LAUGH...");

        Dictionary<string, AudioClip> pieces = new Dictionary<string, AudioClip>();
        stepUntil(() =>
        {
            if (manager.clipAudioSource.clip != laugh)
            {
                pieces[manager.clipAudioSource.clip.name] = manager.clipAudioSource.clip;
            }
            return pieces.Count == 4;
        });
        Assert.Equal(new[] { -165f, -55f, 55f, 165f }, blocks(manager).Select(b => b.anchoredPosition.x));

        int pieceSize = frames / 4 * channels;
        float[] whole = samplesOf(frames * channels);
        for (int i = 0; i < 4; i++)
        {
            float[] piece = new float[pieceSize];
            pieces[i.ToString()].GetData(piece, 0);
            Assert.Equal(whole.Skip(i * pieceSize).Take(pieceSize), piece);
        }
    }
}
