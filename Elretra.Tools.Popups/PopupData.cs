using System.Windows.Controls.Primitives;
using Prism.Mvvm;

namespace Elretra.Tools.Popups
{
    /// <summary>
    /// The state of one popup, bound by the window's popup host: the popup shows <see cref="Content"/> while
    /// <see cref="IsOpen"/> is true.
    /// </summary>
    public class PopupData : BindableBase
    {
        private PopupAnimation _animation;
        private bool _isBlackout;
        private bool _useOverlay;
        private bool _isOpen;
        private object _content;

        public PopupAnimation Animation
        {
            get { return _animation; }
            set { SetProperty(ref _animation, value); }
        }

        /// <summary> Darkens the window behind the popup. </summary>
        public bool IsBlackout
        {
            get { return _isBlackout; }
            set { SetProperty(ref _isBlackout, value); }
        }

        /// <summary> Covers the window behind the popup, so it takes no input while the popup is open. </summary>
        public bool UseOverlay
        {
            get { return _useOverlay; }
            set { SetProperty(ref _useOverlay, value); }
        }

        /// <summary> Setting it false closes the popup, and its host lets it go. </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        /// <summary> What the popup shows: the popup view itself. </summary>
        public object Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value); }
        }
    }
}
