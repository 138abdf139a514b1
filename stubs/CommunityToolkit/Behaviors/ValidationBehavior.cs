// Stand-in for Xamarin.CommunityToolkit's ValidationBehavior: the base of the comment form's field checks.
using System.ComponentModel;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Checks the text of the attached Entry or Editor whenever it changes, or when ForceValidate
    /// is called, and publishes the result in IsValid. IsValid binds OneWayToSource by default, so
    /// a binding on it hands each result to the bound property at once. It stays true until the
    /// first check, so an untouched field shows no error.
    /// </summary>
    public abstract class ValidationBehavior : BaseBehavior<InputView>
    {
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidationBehavior), true, BindingMode.OneWayToSource);

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        /// <summary>
        /// Checks the current text now, e.g. before a form is sent with fields never typed in.
        /// </summary>
        public void ForceValidate()
        {
            IsValid = Validate(View?.Text);
        }

        protected abstract bool Validate(string text);

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnViewPropertyChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.PropertyChanged -= OnViewPropertyChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == InputView.TextProperty.PropertyName)
                ForceValidate();
        }
    }
}
