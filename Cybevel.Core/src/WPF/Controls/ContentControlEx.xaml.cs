/*
 * User control whose content slides up from below each time it is replaced. The Content setter
 * stops any running slide, shifts SlideTransform down by the control's current height, and stores
 * the new content. It then queues a 200 ms cubic ease-out animation back to zero, which holds at
 * its end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Cybevel.Core.WPF.Controls;

/// <summary>
/// Interaction logic for ContentControlEx.xaml
/// </summary>
public partial class ContentControlEx : UserControl
{
    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(ContentControlEx));

    private readonly DoubleAnimation slideAnimation;

    public ContentControlEx()
    {
        InitializeComponent();
        slideAnimation = new DoubleAnimation
        {
            To = 0,
            Duration = TimeSpan.FromMilliseconds(200),
            EasingFunction = new CubicEase
            {
                EasingMode = EasingMode.EaseOut
            },
            FillBehavior = FillBehavior.HoldEnd
        };
    }

    public object Content
    {
        get
        {
            return GetValue(ContentProperty);
        }
        set
        {
            // The animation is cleared first because an active animation would override the local
            // Y value set next.
            SlideTransform.BeginAnimation(TranslateTransform.YProperty, null);
            SlideTransform.Y = ActualHeight;
            slideAnimation.From = ActualHeight;
            SetValue(ContentProperty, value);
            // Loaded priority defers the start until pending layout and rendering of the new
            // content have run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SlideTransform.BeginAnimation(TranslateTransform.YProperty, slideAnimation);
            }), DispatcherPriority.Loaded);
        }
    }
}
