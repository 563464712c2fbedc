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

        var SpriteRenders = gameObject.GetComponentsInChildren<Graphic>();
         // Covers every Graphic in the object and its children, including the root itself and
         // inactive ones are skipped by default.
         foreach (Graphic Spr in SpriteRenders)
         {
            Color color = Spr.color;
            color.a = startOpacity;
            Spr.color = color;

            // Read back after the start alpha is written, so the tween keeps the original RGB and
            // only changes alpha.
            Color localColor = Spr.color; 
            localColor.a = endOpacity;
            Spr.DOColor(localColor, duration);
         }
    }
}
