// Stand-in for Xamarin.CommunityToolkit's EventToCommandBehavior: runs a command when a named event of the attached view fires.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Hooks the event named by EventName on the attached view and, when it fires, executes
    /// Command if it can execute. The parameter is CommandParameter when set, else the event args
    /// passed through EventArgsConverter when one is given, else the event args themselves.
    /// </summary>
    public class EventToCommandBehavior : BaseBehavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventArgsConverterProperty =
            BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IValueConverter EventArgsConverter
        {
            get => (IValueConverter)GetValue(EventArgsConverterProperty);
            set => SetValue(EventArgsConverterProperty, value);
        }

        /// <summary>
        /// The event is looked up by name when the behaviour is attached, so EventName must be set
        /// before; a view without that event throws.
        /// </summary>
        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);

            eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"{bindable.GetType().Name} has no event named '{EventName}'.");
            handler = typeof(EventToCommandBehavior)
                .GetMethod(nameof(OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance)
                .CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo.RemoveEventHandler(bindable, handler);
            eventInfo = null;
            handler = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnEventRaised(object sender, object eventArgs)
        {
            var command = Command;
            if (command == null)
                return;

            var parameter = CommandParameter
                ?? (EventArgsConverter != null
                    ? EventArgsConverter.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture)
                    : eventArgs);

            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
