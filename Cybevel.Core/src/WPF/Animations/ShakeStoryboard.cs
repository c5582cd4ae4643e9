/*
 * Storyboard that shakes an element sideways by animating a Thickness property through three
 * chained ThicknessAnimation segments. SegmentDuration sets their timing and ShakeLength sets
 * their offsets. TargetName and TargetProperty apply one target to all three segments at once.
 */
using System;

using System.Windows;
using System.Windows.Media.Animation;

namespace Cybevel.Core.WPF.Animations;

public class ShakeStoryboard : Storyboard
{
    private double segmentDuration;
    private double shakeLength;

    private readonly ThicknessAnimation firstSegment;
    private readonly ThicknessAnimation secondSegment;
    private readonly ThicknessAnimation thirdSegment;

    /// <summary>
    /// The segments must exist before the property setters below run, because those setters write
    /// straight into them.
    /// </summary>
    public ShakeStoryboard()
    {
        firstSegment = new ThicknessAnimation();
        secondSegment = new ThicknessAnimation();
        thirdSegment = new ThicknessAnimation();

        SegmentDuration = 30;
        ShakeLength = 10;

        Children.Add(firstSegment);
        Children.Add(secondSegment);
        Children.Add(thirdSegment);
    }

    public double SegmentDuration
    {
        get => segmentDuration;
        set
        {
            segmentDuration = value;
            // With d ms per segment, the first segment runs from 0 to d, the second from d to 3d
            // at double length, and the third from 3d to 4d. The default of 30 gives a 120 ms
            // shake.
            firstSegment.Duration = new Duration(TimeSpan.FromMilliseconds(SegmentDuration));

            secondSegment.Duration = new Duration(TimeSpan.FromMilliseconds(SegmentDuration * 2));
            secondSegment.BeginTime = TimeSpan.FromMilliseconds(SegmentDuration);

            thirdSegment.Duration = new Duration(TimeSpan.FromMilliseconds(SegmentDuration));
            thirdSegment.BeginTime = TimeSpan.FromMilliseconds(SegmentDuration * 3);
        }
    }
    public double ShakeLength
    {
        get => shakeLength;
        set
        {
            shakeLength = value;
            firstSegment.From = new Thickness(0, 0, 0, 0);
            // Left gets -L and right gets +L, which shifts a margin leftward. With the default of
            // 10, the left edge goes 0, -10, +10, 0, and each segment starts where the previous
            // one ended.
            firstSegment.To = new Thickness(-ShakeLength, 0, ShakeLength, 0);

            secondSegment.From = new Thickness(-ShakeLength, 0, ShakeLength, 0);
            secondSegment.To = new Thickness(ShakeLength, 0, -ShakeLength, 0);

            thirdSegment.From = new Thickness(ShakeLength, 0, -ShakeLength, 0);
            thirdSegment.To = new Thickness(0, 0, 0, 0);
        }
    }
    public string TargetName
    {
        // Reads from the first segment only; this is enough because the setter writes the same
        // value to all three.
        get => GetTargetName(firstSegment);
        set
        {
            Storyboard.SetTargetName(firstSegment, value);
            Storyboard.SetTargetName(secondSegment, value);
            Storyboard.SetTargetName(thirdSegment, value);
        }
    }
    public PropertyPath TargetProperty
    {
        get => GetTargetProperty(firstSegment);
        set
        {
            Storyboard.SetTargetProperty(firstSegment, value);
            Storyboard.SetTargetProperty(secondSegment, value);
            Storyboard.SetTargetProperty(thirdSegment, value);
        }
    }
}
