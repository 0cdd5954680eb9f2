/*
 * Event types used as keys with Prism's event aggregator: MainWindowViewModel publishes Open,
 * Save, SaveAs and Close, and MainPageViewModel handles them and publishes UpdateTitle back with
 * the new window title.
 */
using Prism.Events;

namespace AzureRelaySetup
{
    public class PrismEvents
    {
        public class Open : PubSubEvent
        {
        }

        public class Save : PubSubEvent
        {
        }

        public class SaveAs : PubSubEvent
        {
        }

        public class Close : PubSubEvent
        {
        }

        public class UpdateTitle : PubSubEvent<string>
        {
        }

        public class Install : PubSubEvent<string>
        {
        }

        public class Uninstall : PubSubEvent
        {
        }
    }

}
