using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Elretra.Tools.Popups
{
    /// <summary>
    /// A popup that belongs to its window: while open it moves with the window, where a plain Popup stays
    /// where it opened.
    /// </summary>
    public class AppPopup : Popup
    {
        private Window _window;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            FollowWindow(Window.GetWindow(this));
        }

        protected override void OnClosed(EventArgs e)
        {
            FollowWindow(null);
            base.OnClosed(e);
        }

        private void FollowWindow(Window window)
        {
            if (_window != null)
            {
                _window.LocationChanged -= OnWindowMoved;
                _window.SizeChanged -= OnWindowMoved;
            }
            _window = window;
            if (_window != null)
            {
                _window.LocationChanged += OnWindowMoved;
                _window.SizeChanged += OnWindowMoved;
            }
        }

        /// <summary>
        /// A change of offset makes the popup work out its place again.
        /// </summary>
        private void OnWindowMoved(object sender, EventArgs e)
        {
            double offset = HorizontalOffset;
            HorizontalOffset = offset + 1;
            HorizontalOffset = offset;
        }
    }
}
