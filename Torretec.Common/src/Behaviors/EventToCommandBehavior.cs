/*
 * Finds the event named by EventName on the attached view through reflection and subscribes a
 * delegate built from OnEvent to it. The lookup happens once, in OnAttachedTo, so EventName must
 * be set before the behaviour is attached. While attached, the behaviour copies the view's binding
 * context, and detaching removes both subscriptions.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Torretec.Common.Behaviors
{
    /// <summary>
    /// Runs Command when the view raises the event named EventName (for example a search bar's
    /// TextChanged), passing the event's arguments.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        View _view;
        EventInfo _event;
        Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // The behaviour takes the view's binding context, so Command binds to the page model.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            // An event name the view's type does not have throws an ArgumentException below, out
            // of OnAttachedTo.
            _event = bindable.GetType().GetRuntimeEvent(EventName);
            if (_event == null)
                throw new ArgumentException($"EventToCommandBehavior: no event '{EventName}' on {bindable.GetType().Name}");
            var onEvent = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // Delegate contravariance lets OnEvent(object, object) bind to handler types whose
            // arguments derive from EventArgs.
            _handler = onEvent.CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // This guard covers an attach that threw before the handler was subscribed.
            if (_event != null && _handler != null)
                _event.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// A binding context set on the view later is copied again here, so Command keeps binding
        /// to the current page model.
        /// </summary>
        void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        void OnEvent(object sender, object eventArgs)
        {
            // The event's arguments are passed both to CanExecute and to Execute, and nothing runs
            // when Command is unset.
            if (Command != null && Command.CanExecute(eventArgs))
                Command.Execute(eventArgs);
        }
    }
}
