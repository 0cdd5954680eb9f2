// Stand-in for the Blend SDK's System.Windows.Interactivity, which no registry serves: only
// TriggerAction<T>, which the tree derives from, and what attaches one.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary> An action attached to an element and run by a trigger. </summary>
    public abstract class TriggerAction : DependencyObject
    {
        /// <summary> The element the action is attached to. </summary>
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject associatedObject) => AssociatedObject = associatedObject;

        internal void CallInvoke(object parameter) => Invoke(parameter);

        /// <summary> Runs the action; the parameter is the trigger's event arguments. </summary>
        protected abstract void Invoke(object parameter);
    }

    /// <summary> An action for elements of type <typeparamref name="T"/>. </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
