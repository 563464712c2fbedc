using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeController : MonoBehaviour
{
    /// <summary>
    /// Always fades from fully transparent to fully opaque, whatever alpha the graphics had before.
    /// </summary>
    public static void FadeIn(float Duration, GameObject gameObject)
    {
        Fade(0, 1, Duration, gameObject);
    }
    public static void FadeAll(float Start, float End, float Duration, GameObject gameObject)
    {
        Fade(Start, End, Duration, gameObject);
    }
    public static void Fade(float startOpacity, float endOpacity, float duration, GameObject gameObject)
    {
        // Set the alpha channel to the start opacity and then fade it to the end opacity over duration seconds

        // Covers every Graphic of the object and its children, the root included; inactive ones
        // are skipped.
        foreach (Graphic graphic in gameObject.GetComponentsInChildren<Graphic>())
        {
            Color color = graphic.color;
            color.a = startOpacity;
            graphic.color = color;

            // The tween keeps the original RGB and only changes alpha.
            color.a = endOpacity;
            graphic.DOColor(color, duration);
        }
    }
}
