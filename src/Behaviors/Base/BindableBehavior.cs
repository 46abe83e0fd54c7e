/*
 * Lets a behavior take part in data binding by giving it the attached element's BindingContext.
 * The context is copied when the behavior is attached and again each time the element's context
 * changes. AssociatedObject keeps the element so the copy can be refreshed.
 */
using System;
using Xamarin.Forms;

namespace DravaRo.Client.Behaviors.Base
{
    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T visualElement)
        {
            base.OnAttachedTo(visualElement);
            this.AssociatedObject = visualElement;

            // A null context is not copied at attach time. The BindingContextChanged handler picks
            // up a later assignment.
            if (visualElement.BindingContext != null)
            {
                this.BindingContext = visualElement.BindingContext;
            }

            visualElement.BindingContextChanged += OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            this.OnBindingContextChanged();
        }

        protected override void OnDetachingFrom(T view)
        {
            view.BindingContextChanged -= OnBindingContextChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This needs OnAttachedTo to have run, because AssociatedObject is set there.
            this.BindingContext = this.AssociatedObject.BindingContext;
        }
    }
}
