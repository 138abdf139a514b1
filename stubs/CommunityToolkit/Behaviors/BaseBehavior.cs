// Stand-in for Xamarin.CommunityToolkit's behaviour base: a behaviour whose BindingContext follows the attached view's.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Behaviours do not inherit a BindingContext, so this one takes the attached view's and
    /// follows it; bindings set on the behaviour resolve against what the view is bound to.
    /// </summary>
    public abstract class BaseBehavior<TView> : Behavior<TView> where TView : VisualElement
    {
        protected TView View { get; private set; }

        protected override void OnAttachedTo(TView bindable)
        {
            base.OnAttachedTo(bindable);
            View = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
        }

        protected override void OnDetachingFrom(TView bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            View = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = View.BindingContext;
        }
    }
}
