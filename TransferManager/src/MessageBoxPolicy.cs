/*
 * Message-box policy, registered in the container, that never suppresses message boxes.
 */
using Elretra.Tools.Popups;

namespace TransferManager
{
    public class MessageBoxPolicy : IMessageBoxPolicy
    {
        public bool SuppressMessageBoxes => false;
    }
}
