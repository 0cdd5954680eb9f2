// Stand-in for the XAML behaviours library (Microsoft.Xaml.Behaviors, NuGet Microsoft.Xaml.Behaviors.Wpf),
// which no registry serves: only TriggerAction<T>, which the tree derives from, and what attaches one.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Runs its actions, with the event arguments, each time the element raises the named event:
    /// <c>&lt;i:Interaction.Triggers&gt;&lt;i:EventTrigger EventName="Click"&gt;&lt;local:SomeAction/&gt;...</c>
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger
    {
        private DependencyObject _associatedObject;

        public EventTrigger()
        {
            Actions.CollectionChanged += OnActionsChanged;
        }

        public string EventName { get; set; }

        public ObservableCollection<TriggerAction> Actions { get; } = new ObservableCollection<TriggerAction>();

        internal void Attach(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            foreach (TriggerAction action in Actions)
            {
                action.Attach(associatedObject);
            }

            EventInfo eventInfo = associatedObject.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{associatedObject.GetType()} has no event '{EventName}'.");
            MethodInfo handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            eventInfo.AddEventHandler(associatedObject, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (TriggerAction action in Actions.ToList())
            {
                action.CallInvoke(e);
            }
        }

        private void OnActionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_associatedObject == null || e.NewItems == null) return;
            foreach (TriggerAction action in e.NewItems)
            {
                action.Attach(_associatedObject);
            }
        }
    }

    /// <summary> The triggers of one element; a trigger added here is attached to it. </summary>
    public class TriggerCollection : Collection<EventTrigger>
    {
        private readonly DependencyObject _associatedObject;

        internal TriggerCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
        }

        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(_associatedObject);
        }
    }

    /// <summary> The attached <c>Interaction.Triggers</c> collection of an element. </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
