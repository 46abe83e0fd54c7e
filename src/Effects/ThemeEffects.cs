/*
 * Defines an attached bool property, Circle, that adds or removes a platform CircleEffect on a
 * view. The property-changed callback runs only for View instances. For any other value than false
 * it adds a new effect instance, and for false it removes the first CircleEffect found. Setting
 * Circle to true in XAML attaches the effect, and setting it back to false detaches it.
 */
using System.Linq;
using Xamarin.Forms;

namespace DravaRo.Client.Effects
{
    public static class ThemeEffects
    {
        public static readonly BindableProperty CircleProperty = BindableProperty.CreateAttached(
            "Circle",
            typeof(bool),
            typeof(ThemeEffects),
            false,
            propertyChanged: OnChanged<CircleEffect, bool>);

        public static bool GetCircle(BindableObject view)
        {
            return (bool)view.GetValue(CircleProperty);
        }

        public static void SetCircle(BindableObject view, bool circle)
        {
            view.SetValue(CircleProperty, circle);
        }

        private static void OnChanged<TEffect, TProp>(BindableObject bindable, object oldValue, object newValue)
            where TEffect : Effect, new()
        {
            var view = bindable as View;

            if (view == null)
            {
                return;
            }

            // Comparing against default(TProp) lets this handler serve any effect and property
            // type. Here false is the default, so false removes the effect and true adds it.
            if (Equals(newValue, default(TProp)))
            {
                var effectToRemove = view.Effects.FirstOrDefault(e => e is TEffect);
                if (effectToRemove != null)
                {
                    view.Effects.Remove(effectToRemove);
                }
            }
            else
            {
                view.Effects.Add(new TEffect());
            }
        }

        /// <summary>
        /// It resolves to the platform implementation registered under the qualified CircleEffect
        /// name.
        /// </summary>
        private class CircleEffect : RoutingEffect
        {
            public CircleEffect() : base($"DravaRo.Client.Effects.{nameof(CircleEffect)}")
            {
            }
        }
    }
}
