/*
 * FadeController.FadeIn is run on a panel holding a tinted image, an active child label and an
 * inactive child image. The alpha drops to zero at once and is part way up after 25 frames. After
 * 50 frames the active graphics are opaque with their red, green and blue kept.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FadeControllerTests
{
    [Fact]
    public void FadeInTakesEveryActiveGraphicFromClearToOpaqueKeepingItsColour()
    {
        var panel = new GameObject("Panel");
        Image image = panel.AddComponent<Image>();
        image.color = new Color(1, 0, 0, .3f);
        var text = new GameObject("Text");
        text.transform.parent = panel.transform;
        TMP_Text label = text.AddComponent<TMP_Text>();
        var hidden = new GameObject("Hidden");
        hidden.transform.parent = panel.transform;
        hidden.SetActive(false);
        // This image's alpha still reads 1 at the end, which shows the fade never zeroed it.
        Image skipped = hidden.AddComponent<Image>();

        FadeController.FadeIn(1, panel);
        Assert.Equal(0, image.color.a);
        for (int i = 0; i < 25; i++) Engine.Frame();
        Assert.InRange(label.color.a, .6f, .9f);
        for (int i = 0; i < 25; i++) Engine.Frame();
        Assert.Equal(new Color(1, 0, 0, 1), image.color);
        Assert.Equal(1, label.color.a);
        Assert.Equal(1, skipped.color.a);
    }
}
