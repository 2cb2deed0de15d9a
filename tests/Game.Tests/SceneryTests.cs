/*
 * Checks timing, geometry and layout rules of scenery and UI pieces: the combo gauge's two
 * sliders, ValueOverTime step lookup and validity, clip ranges and stretched widths on a wider
 * screen, and cloud scrolling bounds with wrapping. The UI tests work through Session command
 * strings and waits, and one test changes Screen.width and must put it back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneryTests
{
    [Fact]
    public void TheComboGaugesBackSliderJumpsAndItsFrontFollowsAfterItsWaitAtItsSpeed()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        Session.Run("wait 1");
        var gauge = (UIComboGauge)Object.FindObjectOfType(typeof(UIComboGauge));

        // The back slider shows 0.8 within 0.4 s while the front stays at 0. The front then starts
        // filling, is between 0.05 and 0.35 at 1.5 s, still rises at 2.5 s and reaches 0.8 by 8.5
        // s.
        gauge.SetGaugeBar(0.8f);
        Session.Run("wait 0.4");
        Assert.Equal(0.8f, gauge.sliderBackGround.sliderValue);
        Assert.Equal(0f, gauge.sliderForeGround.sliderValue);

        Session.Run("wait 1.1");
        float filling = gauge.sliderForeGround.sliderValue;
        Assert.InRange(filling, 0.05f, 0.35f);
        Session.Run("wait 1");
        Assert.True(gauge.sliderForeGround.sliderValue > filling);
        Session.Run("wait 6");
        Assert.Equal(0.8f, gauge.sliderForeGround.sliderValue);
    }

    [Fact]
    public void AValueOverTimeIsAStepFunctionValidOnlyFromZeroUpwards()
    {
        // GetValue returns the value of the latest step whose startTime is at or below t: 9.9
        // gives 1, 10 gives 2, and 30 and 100 give 5.
        var steps = new ValueOverTime { valueInfos = new[] {
            new ValueOverTime.ValueInfo { startTime = 0f, value = 1f },
            new ValueOverTime.ValueInfo { startTime = 10f, value = 2f },
            new ValueOverTime.ValueInfo { startTime = 30f, value = 5f } } };

        Assert.True(steps.IsValid());
        Assert.Equal(new[] { 1f, 1f, 2f, 5f, 5f }, new[] { 0f, 9.9f, 10f, 30f, 100f }.Select(steps.GetValue));

        // A first step that does not start at 0, a repeated start time and an empty ValueOverTime
        // are all invalid.
        steps.valueInfos[0].startTime = 1f;
        Assert.False(steps.IsValid());
        steps.valueInfos[0].startTime = 0f;
        steps.valueInfos[2].startTime = 10f;
        Assert.False(steps.IsValid());
        Assert.False(new ValueOverTime().IsValid());
    }

    [Fact]
    public void ClipRangesAndStretchedWidthsFollowAWiderScreen()
    {
        Session.Start();
        // The wider width is set before the screens are opened and is put back to 960 in finally,
        // even if an assertion fails, so later tests get the default width.
        Screen.width = 1136;
        try
        {
            Session.Run("wait 6", "press Shop", "wait 1", "press Coin Store", "wait 1");
            // The clip scaler is found while the coin store is open, and its range is checked
            // after moving on to the Scores screen.
            var clip = (PanelClipScaler)Resources.FindObjectsOfTypeAll(typeof(PanelClipScaler)).Single();
            Session.Run("press Store Close", "wait 1", "press Close", "wait 1", "press Scores", "wait 1");

            // The clip range shrinks by fixed margins: 1136 − 360 wide and 640 − 240 high.
            Assert.Equal(new Vector4(0f, 0f, 1136f - 360f, 640f - 240f), clip.GetComponent<UIPanel>().clipRange);
            Session.Run("press Close", "wait 1", "press Shop", "wait 1", "press Coin Store", "wait 1");
            var background = GameObject.Find("Store Item(Clone)/Background").transform;
            // A store item's background is stretched to the full screen width.
            Assert.Equal(1136f, background.localScale.x);
        }
        finally
        {
            Screen.width = 960;
        }
    }

    [Fact]
    public void CloudsDriftInsideTheirBoundsAndWrapAround()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        var clouds = (RandomScrolling)Object.FindObjectOfType(typeof(RandomScrolling));
        // Only the child transforms are tracked, not the scroller's own transform.
        Transform[] bones = clouds.GetComponentsInChildren<Transform>().Where(t => t != clouds.transform).ToArray();
        float[] start = bones.Select(b => b.position.x).ToArray();

        bool wrapped = false;
        // 60 half-second steps give 30 s in total. A drop in x between steps marks a wrap, and
        // every child must stay inside scrollBounds at every step.
        for (int i = 0; i < 60; i++)
        {
            float[] before = bones.Select(b => b.position.x).ToArray();
            Session.Run("wait 0.5");
            wrapped |= bones.Where((b, j) => b.position.x < before[j]).Any();
            Assert.All(bones, b => Assert.True(clouds.scrollBounds.Contains(b.position)));
        }

        Assert.True(wrapped);
        Assert.NotEqual(start, bones.Select(b => b.position.x).ToArray());
    }
}
