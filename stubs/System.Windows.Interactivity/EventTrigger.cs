// Stand-in for the Blend SDK's System.Windows.Interactivity, which no registry serves: only
// TriggerAction<T>, which the tree derives from, InvokeCommandAction, and what attaches them.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Runs its actions, with the event arguments, each time the element raises the named event:
    /// <c>&lt;i:Interaction.Triggers&gt;&lt;i:EventTrigger EventName="Click"&gt;&lt;local:SomeAction/&gt;...</c>
    /// Triggers and their actions are Freezables held in dependency properties, as in the Blend SDK, so
    /// that the element is their inheritance context.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : Freezable
    {
        private static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
            "ShadowActions", typeof(FreezableCollection<TriggerAction>), typeof(EventTrigger));

        private DependencyObject _associatedObject;

        public EventTrigger()
        {
            var actions = new FreezableCollection<TriggerAction>();
            SetValue(ActionsProperty, actions);
            ((INotifyCollectionChanged)actions).CollectionChanged += OnActionsChanged;
        }

        public string EventName { get; set; }

        public FreezableCollection<TriggerAction> Actions => (FreezableCollection<TriggerAction>)GetValue(ActionsProperty);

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

        protected override Freezable CreateInstanceCore() => new EventTrigger();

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
    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        private readonly DependencyObject _associatedObject;

        internal TriggerCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnTriggersChanged;
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection(null);

        private void OnTriggersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_associatedObject == null || e.NewItems == null) return;
            foreach (EventTrigger trigger in e.NewItems)
            {
                trigger.Attach(_associatedObject);
            }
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
