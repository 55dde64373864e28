/*
 * Stand-in for the Xceed WPF toolkit's ButtonSpinner, which the package registry here does not
 * serve: a ContentControl that raises Spin on the Up and Down keys and on the mouse wheel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(RoutedEvent routedEvent, SpinDirection direction) : base(routedEvent)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; }
    }

    /// <summary>
    /// Unlike the Xceed control, this stub draws no increase or decrease buttons and has no
    /// AllowSpin or ValidSpinDirection checks, so every Up, Down or wheel input raises Spin.
    /// </summary>
    public class ButtonSpinner : ContentControl
    {
        public static readonly RoutedEvent SpinEvent = EventManager.RegisterRoutedEvent(
            "Spin", RoutingStrategy.Bubble, typeof(EventHandler<SpinEventArgs>), typeof(ButtonSpinner));

        public event EventHandler<SpinEventArgs> Spin
        {
            add { AddHandler(SpinEvent, value); }
            remove { RemoveHandler(SpinEvent, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                RaiseEvent(new SpinEventArgs(SpinEvent, e.Key == Key.Up ? SpinDirection.Increase : SpinDirection.Decrease));
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            RaiseEvent(new SpinEventArgs(SpinEvent, e.Delta > 0 ? SpinDirection.Increase : SpinDirection.Decrease));
            e.Handled = true;
        }
    }
}
