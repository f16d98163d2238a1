/*
 * Shows or hides the first child Canvas, found even while inactive, and tints the first active
 * child RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaskMode : Singleton<MaskMode>
{
    public void SetColor(Color color)
    {
        GetComponentInChildren<RawImage>().color = color;
    }

    public void Enable()
    {
        GetComponentInChildren<Canvas>(true).gameObject.SetActive(true);
    }

    public void Disable()
    {
        GetComponentInChildren<Canvas>(true).gameObject.SetActive(false);
    }
}
