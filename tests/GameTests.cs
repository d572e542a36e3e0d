using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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

    static List<int> pieceOrder(AudioManager manager)
    {
        return blocks(manager).Select(b => b.GetComponent<BlockData>().clipSequenceIndex).ToList();
    }

    /// <summary>
    /// A scene of the given levels, each a 0.3 s clip, stepped until the first level's blocks are placed.
    /// </summary>
    static AudioManager placedBlocks(int splits, int levels = 1)
    {
        AudioClip[] clips = Enumerable.Range(0, levels).Select(i => makeClip("laugh" + i, 300, 1)).ToArray();
        AudioManager manager = Program.BuildScene(Enumerable.Repeat(splits, levels).ToArray(), clips);
        stepUntil(() => blocks(manager).Count == splits);
        return manager;
    }

    /// <summary>
    /// The next plays of the clip source, each a new clip or slot: the piece, the pitch and the
    /// block the highlight is on.
    /// </summary>
    static List<(int piece, float pitch, RectTransform block)> plays(AudioManager manager, int count)
    {
        List<(int, float, RectTransform)> heard = new List<(int, float, RectTransform)>();
        RectTransform highlight = manager.highlightBlock.transform;
        (AudioClip, float) playing = (manager.clipAudioSource.clip, highlight.anchoredPosition.x);
        stepUntil(() =>
        {
            if ((manager.clipAudioSource.clip, highlight.anchoredPosition.x) != playing)
            {
                playing = (manager.clipAudioSource.clip, highlight.anchoredPosition.x);
                heard.Add((int.Parse(playing.Item1.name), manager.clipAudioSource.pitch, blocks(manager).Single(b => b.anchoredPosition.x == playing.Item2)));
            }
            return heard.Count == count;
        });
        return heard;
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

    [Fact]
    public void BlocksNeverStartSolvedAndEachHasItsOwnColour()
    {
        // Half of all shuffles of two blocks come out solved.
        for (int level = 0; level < 20; level++)
        {
            AudioManager manager = placedBlocks(2);
            Assert.Equal(new[] { 1, 0 }, pieceOrder(manager));
            Assert.NotEqual(blocks(manager)[0].GetComponent<Image>().color, blocks(manager)[1].GetComponent<Image>().color);
        }
    }

    [Fact]
    public void PassesPlayTheBlocksLeftToRightEachHigherInPitch()
    {
        AudioManager manager = placedBlocks(3);

        // The first pass has begun; the rest of it, then two more.
        var heard = plays(manager, 8);
        Assert.All(heard, play => Assert.Equal(play.block.GetComponent<BlockData>().clipSequenceIndex, play.piece));
        Assert.Equal(new[] { 0f, 110f, -110f, 0f, 110f, -110f, 0f, 110f }, heard.Select(play => play.block.anchoredPosition.x));
        Assert.Equal(heard[2].pitch + 0.05f, heard[5].pitch, 3);
    }

    [Fact]
    public void DraggingABlockOntoItsNeighbourTradesTheirSlots()
    {
        AudioManager manager = placedBlocks(3);
        List<int> order = pieceOrder(manager);
        float[] slots = { -110f, 0f, 110f };

        Program.Drag(manager.panel, -110f, 5f);
        Assert.Equal(order, pieceOrder(manager));
        Assert.Equal(slots, blocks(manager).Select(b => b.anchoredPosition.x));

        // Piece 0 leaves its place, so the level is not won by the trade.
        int from = order.IndexOf(0), to = from < 2 ? from + 1 : from - 1;
        Program.Drag(manager.panel, slots[from], slots[to] - slots[from]);
        (order[from], order[to]) = (order[to], order[from]);
        Assert.Equal(order, pieceOrder(manager));
        Assert.Equal(slots, blocks(manager).Select(b => b.anchoredPosition.x));

        // Half the way back trades them back; the neighbour passed stays passed.
        Program.Drag(manager.panel, slots[to], (slots[from] - slots[to]) / 2f);
        (order[from], order[to]) = (order[to], order[from]);
        Assert.Equal(order, pieceOrder(manager));

        // Two pieces of the current pass remain, then the next pass.
        Assert.Equal(order, plays(manager, 5).Skip(2).Select(play => play.piece));
    }

    [Fact]
    public void SolvingEachLevelMovesOnAndTheLastEndsInVictory()
    {
        AudioManager manager = placedBlocks(2, levels: 2);

        // Two blocks always start swapped; the first level is solved in its first pass.
        Program.Drag(manager.panel, -55f, 110f);
        stepUntil(() => manager.label.text == "LAUGH CONSTRUCTED");
        Assert.True(manager.sfxAudioSource.isPlaying);
        stepUntil(() => manager.label.text == "LISTEN CLOSE");
        Assert.Same(manager.initialClips[1], manager.clipAudioSource.clip);
        Assert.Empty(blocks(manager));

        // The second once its loop has begun, which no pass of the first level joins.
        stepUntil(() => blocks(manager).Count == 2);
        Assert.All(plays(manager, 2), play => Assert.Equal(1f, play.pitch));
        Program.Drag(manager.panel, -55f, 110f);
        stepUntil(() => manager.label.text == "VICTORY!");
    }

    [Fact]
    public void SubClipRectangleFollowsTheDragOverTheCanvasScale()
    {
        Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();
        canvas.scaleFactor = 2f;
        GameObject block = new GameObject("Block");
        block.transform.sizeDelta = new Vector2(100f, 100f);
        block.transform.parent = canvas.gameObject.transform;
        block.AddComponent<SubClipRectangle>();

        Program.Drag(canvas.gameObject.transform, 0f, 30f);
        Assert.Equal(15f, block.transform.anchoredPosition.x);
    }
}
