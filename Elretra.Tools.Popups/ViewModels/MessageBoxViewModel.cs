using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;

namespace Elretra.Tools.Popups.ViewModels
{
    /// <summary>
    /// The message box popup: its text, its buttons, and the answer the caller awaits.
    /// </summary>
    public class MessageBoxViewModel : PopupViewModelBase
    {
        private readonly TaskCompletionSource<MessageBoxResult> _result =
            new TaskCompletionSource<MessageBoxResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// The button of <paramref name="defaultResult"/> is the default one (Enter), or the first button when the
        /// type has no such button; the last button answers Escape.
        /// </summary>
        public MessageBoxViewModel(string message, string caption, PopupEvents.MBType type, MessageBoxResult defaultResult)
        {
            Message = message;
            Caption = caption;

            MessageBoxResult[] results;
            switch (type)
            {
                case PopupEvents.MBType.YesNo:
                    results = new[] { MessageBoxResult.Yes, MessageBoxResult.No };
                    break;
                case PopupEvents.MBType.YesNoCancel:
                    results = new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel };
                    break;
                default:
                    results = new[] { MessageBoxResult.OK };
                    break;
            }
            MessageBoxResult defaultButton = results.Contains(defaultResult) ? defaultResult : results[0];
            Buttons = results.Select(r => new MessageBoxButtonInfo(r, r == defaultButton, r == results.Last())).ToList();

            Answer = new DelegateCommand<MessageBoxButtonInfo>(OnAnswer);

            PopupData.IsBlackout = true;
            PopupData.UseOverlay = true;
            PopupData.IsOpen = true;
        }

        public string Message { get; }

        public string Caption { get; }

        public IReadOnlyList<MessageBoxButtonInfo> Buttons { get; }

        /// <summary>
        /// Closes the message box with the button given as parameter.
        /// </summary>
        public DelegateCommand<MessageBoxButtonInfo> Answer { get; }

        /// <summary>
        /// Completes when the user answers.
        /// </summary>
        public Task<MessageBoxResult> Result => _result.Task;

        private void OnAnswer(MessageBoxButtonInfo button)
        {
            PopupData.IsOpen = false;
            _result.TrySetResult(button.Result);
        }
    }

    /// <summary>
    /// One button of a message box; its label is the name of its result.
    /// </summary>
    public class MessageBoxButtonInfo
    {
        public MessageBoxButtonInfo(MessageBoxResult result, bool isDefault, bool isCancel)
        {
            Result = result;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        public MessageBoxResult Result { get; }

        public string Label => Result.ToString();

        public bool IsDefault { get; }

        public bool IsCancel { get; }
    }
}
