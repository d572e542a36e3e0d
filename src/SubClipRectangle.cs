using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Moves a UI block horizontally while dragged; position is in the parent canvas's anchored units.
/// </summary>
public class SubClipRectangle : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
{
    private RectTransform rectTransform;
    private Canvas canvas;

    private CanvasGroup canvasGroup;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // The nearest parent canvas supplies the scale factor that converts screen pixel deltas
        // into anchored units.
        canvas = GetComponentInParent<Canvas>();
    }

    /// <summary>
    /// Implemented so the block receives pointer-down, which drag events depend on.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Do nothing on PointerDown, as we only want to detect drag events
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Move the rectangle along the X-axis based on the pointer's position
        rectTransform.anchoredPosition += new Vector2(eventData.delta.x / canvas.scaleFactor, 0f);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
