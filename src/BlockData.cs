/*
 * Tags each draggable block with the sub-clip it plays; a level is won when every block's index
 * matches its slot.
 */
using UnityEngine;

public class BlockData : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until the clip splitter assigns the block its piece's position in the original
    /// clip.
    /// </summary>
    public int clipSequenceIndex =-1;
    public int occupiedSlot = -1;
}
