using System;
using System.Windows;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// A Win32-style message box for the engine's prompts, shown with WPF: nType holds the MB_*
    /// buttons and icon, nDefault the default answer, and DoModal returns the button's ID* value.
    /// WPF's MessageBoxButton, MessageBoxImage and MessageBoxResult have the Win32 values, so they
    /// are cast; the buttons WPF lacks (abort/retry/ignore) make DoModal throw.
    /// </summary>
    public class WPFMessageBox
    {
        public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs args);

        /// <summary>
        /// The box being shown, raised to the handler given to the constructor.
        /// </summary>
        public class MessageBoxEventArgs : EventArgs
        {
            public string Message { get; set; }
            public string Caption { get; set; }
            public uint Type { get; set; }
            public uint HelpId { get; set; }
            public int Default { get; set; }
        }

        private readonly MessageBoxEventHandler _raise;
        private readonly MessageBoxEventArgs _args;
        private readonly Window _owner;

        /// <param name="owner">The window the box belongs to; null for the application's main window.</param>
        public WPFMessageBox(MessageBoxEventHandler raise, string msg, string caption, uint nType, uint nIDHelp, int nDefault, Window owner)
        {
            _raise = raise;
            _args = new MessageBoxEventArgs { Message = msg, Caption = caption, Type = nType, HelpId = nIDHelp, Default = nDefault };
            _owner = owner;
        }

        /// <summary>
        /// Raises the event, then shows the box on the application's thread until it is answered.
        /// </summary>
        public int DoModal()
        {
            _raise(this, _args);
            var app = Application.Current;
            return app.Dispatcher.Invoke(() => (int)MessageBox.Show(_owner ?? app.MainWindow, _args.Message, _args.Caption,
                (MessageBoxButton)(_args.Type & 0x0F), (MessageBoxImage)(_args.Type & 0xF0), (MessageBoxResult)_args.Default));
        }
    }
}
