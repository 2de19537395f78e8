/*
 * Reads StatusOverlayManager's private overlay object and image by reflection, then steps frames
 * to watch the vignette's alpha after each UpdateOverlay call. It checks a fade to intensity times
 * the optional factor, a 0.95 ceiling, and a fade-out that deactivates the overlay only once alpha
 * reaches zero.
 */
using System.Reflection;
using ObroVio.Handlers;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVio.Tests;

public class OverlayTests
{
    /// <summary>
    /// Reads non-public instance fields of the singleton by name, so renaming either field breaks
    /// these tests.
    /// </summary>
    private static T Field<T>(string name) =>
        (T)typeof(StatusOverlayManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(StatusOverlayManager.Instance);

    [Fact]
    public void TheVignetteFadesInCappedAtNinetyFivePercentThenFadesOutAndHides()
    {
        _ = World.Plugin;
        var overlay = Field<GameObject>("_masterOverlay");
        var image = Field<Image>("_overlayImage");
        Assert.NotNull(image);
        Assert.False(overlay.activeSelf);

        // Intensity 0.8 times the factor 0.5 gives a target alpha of 0.4 in pure red.
        StatusOverlayManager.Instance.UpdateOverlay(new Color(1f, 0f, 0f), 0.8f, true, 0.5f);
        Assert.True(overlay.activeSelf);
        World.FramesUntil(() => image.color.a == 0.4f);
        Assert.Equal((1f, 0f, 0f), (image.color.r, image.color.g, image.color.b));

        // Intensity 2 would exceed full opacity, so alpha stops at 0.95 and stays there through
        // another whole second.
        StatusOverlayManager.Instance.UpdateOverlay(new Color(0f, 1f, 0f), 2f, true);
        World.FramesUntil(() => image.color.a == 0.95f);
        GameHost.Frame(1f);
        Assert.Equal(0.95f, image.color.a);

        StatusOverlayManager.Instance.UpdateOverlay(default, 0f, false);
        // One short frame after switching off, the overlay is still active because it fades out
        // before hiding.
        GameHost.Frame(0.1f);
        Assert.True(overlay.activeSelf);
        World.FramesUntil(() => !overlay.activeSelf);
        Assert.Equal(0f, image.color.a);
    }
}
