using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the game: builds the scene the editor would hold, imports the clips,
/// runs the frames in real time and turns typed lines into pointer drags.
/// </summary>
public static class Program
{
    const string usage = "usage: dotnet run --project example -- SPLITS CLIP.wav... then type: drag X DX";

    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine(usage);
            return;
        }
        AudioManager manager = BuildScene(args[0].Split(',').Select(int.Parse).ToArray(), args.Skip(1).Select(loadWav).ToArray());

        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        string shown = null;
        while (!lines.IsCompleted)
        {
            while (lines.TryTake(out string line))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "drag" && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float dx))
                {
                    Drag(manager.panel, x, dx);
                }
                else
                {
                    Console.WriteLine(usage);
                }
            }
            PlayerLoop.Step((float)clock.Elapsed.TotalSeconds - PlayerLoop.time);

            string screen = describeScreen(manager);
            if (screen != shown)
            {
                Console.WriteLine(shown = screen);
            }
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// The scene: a canvas with the panel and the highlight block, the block prefab, the label, the
    /// two audio sources and the AudioManager with all its fields set.
    /// </summary>
    public static AudioManager BuildScene(int[] levelSplits, AudioClip[] initialClips)
    {
        Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();
        RectTransform panel = new GameObject("Panel").transform;
        panel.parent = canvas.gameObject.transform;

        GameObject subClipPrefab = new GameObject("Block");
        subClipPrefab.transform.sizeDelta = new Vector2(100f, 100f);
        subClipPrefab.AddComponent<Image>();
        subClipPrefab.AddComponent<EventTrigger>();
        subClipPrefab.AddComponent<BlockData>();

        GameObject highlightBlock = new GameObject("Highlight");
        highlightBlock.transform.sizeDelta = new Vector2(100f, 100f);
        highlightBlock.transform.parent = panel;
        highlightBlock.SetActive(false);

        AudioManager manager = new GameObject("AudioManager").AddComponent<AudioManager>();
        manager.clipAudioSource = new GameObject("Clip").AddComponent<AudioSource>();
        manager.sfxAudioSource = new GameObject("Sfx").AddComponent<AudioSource>();
        manager.sfxAudioSource.clip = AudioClip.Create("success", 8000, 1, 8000, false); // Blank placeholder
        manager.canvas = canvas;
        manager.panel = panel;
        manager.subClipPrefab = subClipPrefab;
        manager.highlightBlock = highlightBlock;
        manager.label = new GameObject("Label").AddComponent<TMP_Text>();
        manager.initialClips = initialClips;
        manager.levelSplits = levelSplits;
        return manager;
    }

    /// <summary>
    /// Presses on the block under x in the parent, moves it by dx in drag events of at most 10 units
    /// each, then releases; every drag handler on the block gets each event.
    /// </summary>
    public static void Drag(RectTransform parent, float x, float dx)
    {
        RectTransform block = parent.children.FirstOrDefault(b => b.gameObject.GetComponents<IDragHandler>().Length > 0 && Math.Abs(b.anchoredPosition.x - x) <= b.sizeDelta.x / 2f);
        if (block == null)
        {
            return;
        }

        PointerEventData eventData = new PointerEventData();
        for (float moved = 0f; moved < Math.Abs(dx); moved += 10f)
        {
            eventData.delta = new Vector2(Math.Sign(dx) * Math.Min(10f, Math.Abs(dx) - moved), 0f);
            foreach (IDragHandler handler in block.gameObject.GetComponents<IDragHandler>())
            {
                handler.OnDrag(eventData);
            }
        }
        foreach (IEndDragHandler handler in block.gameObject.GetComponents<IEndDragHandler>())
        {
            handler.OnEndDrag(eventData);
        }
    }

    /// <summary>
    /// The label while it is shown, then the blocks' x positions left to right, the highlighted one
    /// in brackets.
    /// </summary>
    static string describeScreen(AudioManager manager)
    {
        RectTransform highlight = manager.highlightBlock.transform;
        var blocks = manager.panel.children.Where(b => b != highlight).OrderBy(b => b.anchoredPosition.x).Select(b =>
            highlight.gameObject.activeSelf && highlight.anchoredPosition.x == b.anchoredPosition.x ? $"[{b.anchoredPosition.x}]" : $"{b.anchoredPosition.x}");
        return ((manager.label.gameObject.activeSelf ? manager.label.text + "  " : "") + string.Join(" ", blocks)).TrimEnd();
    }

    /// <summary>
    /// A 16-bit PCM WAV file, mono or stereo, as a clip named after the file.
    /// </summary>
    static AudioClip loadWav(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        int channels = 1, frequency = 44100;
        for (int at = 12, size; at + 8 <= bytes.Length; at += 8 + size + size % 2)
        {
            string chunk = Encoding.ASCII.GetString(bytes, at, 4);
            size = BitConverter.ToInt32(bytes, at + 4);
            if (chunk == "fmt ")
            {
                channels = BitConverter.ToInt16(bytes, at + 10);
                frequency = BitConverter.ToInt32(bytes, at + 12);
            }
            else if (chunk == "data")
            {
                float[] samples = new float[size / 2];
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = BitConverter.ToInt16(bytes, at + 8 + 2 * i) / 32768f;
                }
                AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples.Length / channels, channels, frequency, false);
                clip.SetData(samples, 0);
                return clip;
            }
        }
        throw new InvalidDataException(path + " holds no data chunk");
    }
}
