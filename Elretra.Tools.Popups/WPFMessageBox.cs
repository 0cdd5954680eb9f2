using System.Threading.Tasks;
using System.Windows;
using Elretra.Tools.Popups.ViewModels;
using Elretra.Tools.Popups.Views;
using Prism.Events;
using Unity;
using Unity.Resolution;

namespace Elretra.Tools.Popups
{
    /// <summary>
    /// A message box shown inside the window, as a modal popup of its <see cref="PopupContainerViewModelBase"/>.
    /// </summary>
    public static class WPFMessageBox
    {
        /// <summary>
        /// Shows the message box and completes with the button the user chose. When the container's
        /// <see cref="IMessageBoxPolicy"/> suppresses message boxes, nothing is shown and it completes at once
        /// with <paramref name="defaultResult"/>. The image is not drawn.
        /// </summary>
        public static Task<MessageBoxResult> ShowDialogAsync(IUnityContainer container, IEventAggregator eventAggregator, string message,
            string caption = "", PopupEvents.MBType type = PopupEvents.MBType.OK, MessageBoxImage image = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            if (container.IsRegistered<IMessageBoxPolicy>() && container.Resolve<IMessageBoxPolicy>().SuppressMessageBoxes)
                return Task.FromResult(defaultResult);

            return ShowDialogAsyncNoSuppress(container, eventAggregator, message, caption, type, image, defaultResult);
        }

        /// <summary>
        /// Shows the message box whatever the policy says. It is shown by the popup host listening on
        /// <paramref name="eventAggregator"/>; without one the task never completes.
        /// </summary>
        public static Task<MessageBoxResult> ShowDialogAsyncNoSuppress(IUnityContainer container, IEventAggregator eventAggregator, string message,
            string caption = "", PopupEvents.MBType type = PopupEvents.MBType.OK, MessageBoxImage image = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var viewModel = new MessageBoxViewModel(message, caption, type, defaultResult);
            eventAggregator.GetEvent<PopupEvents.ShowPopup>().Publish(
                new PopupEvents.ResolveInfo(typeof(MessageBoxView), new DependencyOverride<MessageBoxViewModel>(viewModel)));
            return viewModel.Result;
        }
    }
}
