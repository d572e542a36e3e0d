using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class AudioManager : MonoBehaviour
{
    public AudioSource clipAudioSource; // The AudioSource component
    public AudioSource sfxAudioSource; // The AudioSource component
    public Canvas canvas; // Reference to the UI canvas
    public RectTransform panel; // Parent for the sub-clip blocks

    public GameObject subClipPrefab; // Prefab for draggable subClip rectangles
    public GameObject highlightBlock; // Marker for the block currently playing
    public TMPro.TMP_Text label; // Status message text

    public AudioClip[] initialClips; // The AudioClip to split
    List<AudioClip> subClips; // The split pieces of the current clip

    RectTransform[] subClipSlots;
    int curLevel = 0;
    float curClipModifier = 0.05f;

    public int[] levelSplits; // Number of sub-clips to create 

    float subClipWidth= 110f;

    int numberOfClips
    {
        get
        {
            return levelSplits[curLevel];
        }
    }

    bool levelActive = false;

    void Start()
    {
        startLevel();
    }

    void startLevel()
    {
        subClips = new List<AudioClip> { };
        cleanLevel();
        clipAudioSource.pitch = 1;

        if (curLevel < initialClips.Length)
        {
            StartCoroutine(processClip(curLevel));
        }
        else
        {
            showLabel("VICTORY!");
            // Message for game won
        }
    }

    void showLabel(string text)
    {
        label.text = text;
        label.gameObject.SetActive(true);
    }

    void hideLabel()
    {
        label.gameObject.SetActive(false);
    }

    void cleanLevel()
    {
        if (subClipSlots == null || subClipSlots.Length == 0)
        {
            return;
        }

        for (int s = 0; s < subClipSlots.Length; s++)
        {
            Destroy(subClipSlots[s].gameObject);
        }
    }



    /// <summary>
    /// Plays the whole clip, splits it, shuffles the blocks, then loops the pieces in block order
    /// until the level is won.
    /// </summary>
    IEnumerator processClip(int clipID)
    {
        // Play the original clip
        AudioClip curClip = initialClips[clipID]; 

        clipAudioSource.clip = curClip;
        clipAudioSource.Play();

        showLabel("LISTEN CLOSE");

        while (clipAudioSource.isPlaying)
        {
            yield return null;
        }

        Debug.Log("Original clip played");


        // Split the clip and play the split
        showLabel("DECONSTRUCTING LAUGH...");
        yield return new WaitForSeconds(1);

        subClips = splitClip(curClip).ToList();

        shuffleList();

        hideLabel();

        // Create draggable rectangles for each sub-clip
        placeBlocks();


        // Play all sub-clips in the order of the rectangles
        yield return StartCoroutine(PlayAudioClipsCoroutine(subClipSlots));
        yield return new WaitForSeconds(1);
        Debug.Log("Rearranged clip played");

        // A level won during that first pass has already started the next one.
        if (clipID != curLevel)
        {
            yield break;
        }
        levelActive = true;
        StartCoroutine(autoPlay());



        yield return null;
    }

    IEnumerator autoPlay()
    {
        while (levelActive)
        {
            yield return StartCoroutine(PlayAudioClipsCoroutine(subClipSlots));
            yield return new WaitForSeconds(1);
            if (levelActive)
            {
                clipAudioSource.pitch += curClipModifier;
            }
        }

        yield return null;
    }

    #region Splitting
    /// <summary>
    /// Also creates one block per piece, so the piece index and each block's clipSequenceIndex
    /// always match.
    /// </summary>
    AudioClip[] splitClip(AudioClip originalAudioClip)
    {
        subClipSlots = new RectTransform[numberOfClips];

        // Calculate the size of each sub-clip
        int subClipSize = (int)(originalAudioClip.length / numberOfClips * originalAudioClip.frequency);

        // Create an array to hold the sub-clips
        AudioClip[] subClips = new AudioClip[numberOfClips];

        // Create sub-clips and feed them into the subClips array
        for (int i = 0; i < numberOfClips; i++)
        {
            int curPos = i * subClipSize;

            subClips[i] = AudioClip.Create(i.ToString(), subClipSize, originalAudioClip.channels, originalAudioClip.frequency, false);

            float[] data = new float[subClipSize * originalAudioClip.channels];
            originalAudioClip.GetData(data, curPos);
            subClips[i].SetData(data, 0);

            GameObject obj = Instantiate(subClipPrefab, panel);

            

            obj.GetComponent<BlockData>().clipSequenceIndex = i;
            subClipSlots[i] = obj.GetComponent<RectTransform>();
        }


        return subClips;
    }
    #endregion


    /// <summary>
    /// Fisher-Yates shuffle of the block order; the pieces themselves stay in sequence order in
    /// subClips.
    /// </summary>
    void shuffleList()
    {
        System.Random rng = new System.Random();
        int n = subClipSlots.Length;

        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            RectTransform value = subClipSlots[k];
            subClipSlots[k] = subClipSlots[n];
            subClipSlots[n] = value;
        }

        // A shuffle that lands already solved would win on the first loop, so the first and last
        // blocks are swapped; with only one block this still leaves it solved.
        if (checkForWin())
        {
            Debug.Log("Preventing auto win");
            RectTransform value = subClipSlots[subClipSlots.Length - 1];
            subClipSlots[subClipSlots.Length - 1] = subClipSlots[0];
            subClipSlots[0] = value;
        }
    }

    /// <summary>
    /// Plays the pieces in the order of the blocks, not the order of subClips, so the player hears
    /// the current arrangement.
    /// </summary>
    IEnumerator PlayAudioClipsCoroutine(RectTransform[] slots)
    {        
        // Stop any ongoing audio playback
        clipAudioSource.Stop();

        // Iterate over the sub-clip rectangles in order and play their assigned audio clips
        for (int i = 0; i < slots.Length; i++)
        {
            // Get the current rectangle
            RectTransform rectTransform = slots[i];

            // Play the audio clip associated with the current rectangle
            clipAudioSource.clip = subClips[rectTransform.GetComponent<BlockData>().clipSequenceIndex];

            highlightSlot(i);
            clipAudioSource.Play();

            // Wait until the audio clip playback is complete
            while (clipAudioSource.isPlaying)
            {
                yield return null;
            }

            unhighlightSlot(i);

        }

        Debug.Log("All audio clips have been played.");

        // The win check runs only after a full pass, so a correct order is confirmed by hearing it
        // through once.
        if (checkForWin())
        {
            // curLevel is advanced before startLevel, which picks the next clip or shows victory
            // when none remain.
            curLevel++;
            // Stops autoPlay after its current pass.
            levelActive = false;
            showLabel("LAUGH CONSTRUCTED");
            sfxAudioSource.Play();
            yield return new WaitForSeconds(1);
            hideLabel();
            startLevel();
        }
    }

    void highlightSlot(int slotIndex)
    {
        highlightBlock.GetComponent<RectTransform>().anchoredPosition = new Vector2(getXPos(slotIndex), 0f);
        highlightBlock.SetActive(true);
    }
    void unhighlightSlot(int slotIndex)
    {
        highlightBlock.SetActive(false);
    }

    float getXPos(int index)
    {
        // Centres the row on the panel; with 5 blocks and width 110 the origin is -110 * 4 / 2 = -220,
        // so blocks sit at -220, -110, 0, 110, 220, and 4 blocks at -165, -55, 55, 165.
        return (-subClipWidth * (numberOfClips - 1) / 2f + subClipWidth * index);
    }

    void placeBlocks()
    { 
        for (int i = 0; i < numberOfClips; i++)
        {

            GameObject obj = subClipSlots[i].gameObject;
            float blockXPos = getXPos(i);
            int subClipIndex = obj.GetComponent<BlockData>().clipSequenceIndex;

            // Get the block's EventTrigger
            var trigger = obj.GetComponent<EventTrigger>();


            var dragEntry = new EventTrigger.Entry
            {
                eventID = EventTriggerType.Drag
            };
            // The closure captures the piece index, not the slot index, because the block's slot
            // changes as it is swapped.
            dragEntry.callback.AddListener((data) => OnDrag(subClipIndex, (PointerEventData)data));
            trigger.triggers.Add(dragEntry);

            var endDragEntry = new EventTrigger.Entry
            {
                eventID = EventTriggerType.EndDrag
            };
            endDragEntry.callback.AddListener((data) => OnEndDrag(subClipIndex));
            trigger.triggers.Add(endDragEntry);

            RectTransform rectTransform = obj.GetComponent<Image>().rectTransform;
            obj.GetComponent<Image>().color = Random.ColorHSV();
            rectTransform.anchoredPosition = new Vector2(blockXPos, 0f);
        }
    }

    public void OnBeginDrag(int subClipIndex)
    {
    }

    /// <summary>
    /// Returns -1 when no block carries the index; callers index the array with the result
    /// directly.
    /// </summary>
    int getSlotByClipIndex(int index)
    {
        for (int s = 0; s < numberOfClips; s++)
        {
            if (subClipSlots[s].GetComponent<BlockData>().clipSequenceIndex == index)
            {
                return s;
            }
        }
        return -1;
    }


    public void OnDrag(int subClipIndex, PointerEventData eventData)
    {
        int slotIndex = getSlotByClipIndex(subClipIndex);

        // Pointer delta is in screen pixels, so it is divided by the canvas scale to move in
        // anchored units; only X moves.
        Vector2 newPosition = subClipSlots[slotIndex].anchoredPosition + new Vector2(eventData.delta.x / canvas.scaleFactor, 0f);

        subClipSlots[slotIndex].anchoredPosition = newPosition;

        // Check if the dragged rectangle is overlapping with any instantiation spaces
        int targetIndex = FindTargetSlot(slotIndex);
        if (targetIndex != -1 && (targetIndex - slotIndex) * eventData.delta.x > 0)
        {
            // The swap happens as soon as the block overlaps the neighbour it moves towards, so a
            // block passes through neighbours one slot at a time while dragging; the neighbour just
            // traded still overlaps it from behind.
            MoveSubClip(slotIndex, targetIndex);
        }
    }

    public void OnEndDrag(int subClipIndex)
    {
        int slotIndex = getSlotByClipIndex(subClipIndex);
        // Snaps the dropped block back to the position of whatever slot it now occupies.
        subClipSlots[slotIndex].anchoredPosition = new Vector2(getXPos(slotIndex), 0f);
    }





    /// <summary>
    /// Returns the first other slot whose rectangle overlaps the given slot's, or -1.
    /// </summary>
    int FindTargetSlot(int slotIndex)
    {
        for (int i = 0; i < numberOfClips; i++)
        {
            if (i != slotIndex && AreRectsOverlapping(subClipSlots[slotIndex], subClipSlots[i]))
            {
                return i;
            }
        }

        return -1; // No overlapping instantiation space found
    }

    /// <summary>
    /// Overlap is tested by whether any corner of either rectangle lies inside the other, using
    /// world corners 0 (bottom-left) and 2 (top-right) as bounds.
    /// </summary>
    bool AreRectsOverlapping(RectTransform rect1, RectTransform rect2)
    {
        Vector3[] corners1 = new Vector3[4];
        Vector3[] corners2 = new Vector3[4];

        rect1.GetWorldCorners(corners1);
        rect2.GetWorldCorners(corners2);



        for (int i = 0; i < 4; i++)
        {
            if (corners1[i].x >= corners2[0].x && corners1[i].x <= corners2[2].x && corners1[i].y >= corners2[0].y && corners1[i].y <= corners2[2].y)
            {
                return true;
            }
        }

        for (int i = 0; i < 4; i++)
        {
            if (corners2[i].x >= corners1[0].x && corners2[i].x <= corners1[2].x && corners2[i].y >= corners1[0].y && corners2[i].y <= corners1[2].y)
            {
                return true;
            }
        }

        return false;
    }

    void MoveSubClip(int sourceIndex, int targetIndex)
    {
        

        // Only the target block is moved, into the source slot's position; the dragged block keeps
        // following the pointer.
        subClipSlots[targetIndex].anchoredPosition = new Vector2(getXPos(sourceIndex), 0f);

        // Swap the positions of the source and target rectangles
        RectTransform temp = subClipSlots[sourceIndex];
        subClipSlots[sourceIndex] = subClipSlots[targetIndex];
        subClipSlots[targetIndex] = temp;
    }

    /// <summary>
    /// Won when every slot s holds the piece with index s.
    /// </summary>
    bool checkForWin()
    {
        for (int i = 0; i < subClipSlots.Length; i++)
        {
            if (subClipSlots[i].GetComponent<BlockData>().clipSequenceIndex != i)
            {
                return false;
            }
        }

        return true;
    }
}
