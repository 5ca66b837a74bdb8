using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FirstFloor.ModernUI.App.Tools.Control
{
    public static class Animation
    {
        public static void MarginAnimation(FrameworkElement element, Thickness from, Thickness to, double seconds)
        {
            element.BeginAnimation(FrameworkElement.MarginProperty, new ThicknessAnimation(from, to, TimeSpan.FromSeconds(seconds)));
        }

        /// <summary>
        /// Shows the hint with text and fades it in. The callers hide it again by setting its
        /// Visibility.
        /// </summary>
        public static void HintTextBlockAnimation(TextBlock textBlock, string text, bool autoReverse = false, bool isForever = false)
        {
            textBlock.Text = text;
            textBlock.Visibility = Visibility.Visible;
            DoubleAnimation animation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.3)) { AutoReverse = autoReverse };
            if (isForever)
            {
                animation.RepeatBehavior = RepeatBehavior.Forever;
            }
            textBlock.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Moves the element up by offset from where it is, through its top margin.
        /// MoveDownAnimation with the same offset undoes it.
        /// </summary>
        public static void MoveUpAnimation(FrameworkElement element, double offset)
        {
            Thickness from = element.Margin;
            MarginAnimation(element, from, new Thickness(from.Left, from.Top - offset, from.Right, from.Bottom), 0.2);
        }

        public static void MoveDownAnimation(FrameworkElement element, double offset)
        {
            Thickness from = element.Margin;
            MarginAnimation(element, from, new Thickness(from.Left, from.Top + offset, from.Right, from.Bottom), 0.2);
        }

        /// <summary>
        /// Fades the element to opacity. Above 0 it is made Visible first and, when it was not
        /// shown, fades in from 0. At 0 it ends with hiddenVisibility, Collapsed by default.
        /// </summary>
        public static void FloatElement(UIElement element, double opacity, Visibility hiddenVisibility = Visibility.Collapsed)
        {
            DoubleAnimation animation = new DoubleAnimation(opacity, TimeSpan.FromSeconds(0.3));
            if (opacity > 0)
            {
                if (element.Visibility != Visibility.Visible)
                {
                    animation.From = 0;
                    element.Visibility = Visibility.Visible;
                }
            }
            else
            {
                animation.Completed += (sender, e) =>
                {
                    // A fade-in started meanwhile keeps the element shown.
                    if (element.Opacity == 0)
                    {
                        element.Visibility = hiddenVisibility;
                    }
                };
            }
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
