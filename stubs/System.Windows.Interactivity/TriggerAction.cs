// Stand-in for the Blend SDK's System.Windows.Interactivity, which no registry serves: only
// TriggerAction<T>, which the tree derives from, InvokeCommandAction, and what attaches them.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action attached to an element and run by a trigger. A Freezable, as in the Blend SDK, so that
    /// bindings on it find the element's DataContext.
    /// </summary>
    public abstract class TriggerAction : Freezable
    {
        /// <summary> The element the action is attached to. </summary>
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject associatedObject) => AssociatedObject = associatedObject;

        internal void CallInvoke(object parameter) => Invoke(parameter);

        /// <summary> Runs the action; the parameter is the trigger's event arguments. </summary>
        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary> An action for elements of type <typeparamref name="T"/>. </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary> Runs <see cref="Command"/> when triggered: <c>&lt;i:InvokeCommandAction Command="{Binding Save}"/&gt;</c>. </summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(Input.ICommand), typeof(InvokeCommandAction));

        public Input.ICommand Command
        {
            get => (Input.ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            if (Command != null && Command.CanExecute(null)) Command.Execute(null);
        }
    }
}
