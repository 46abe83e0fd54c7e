/*
 * Holds one form value, its rules and the result of its last check. Rules run only when Validate
 * is called, not when Value is set, so Errors and IsValid keep their last result until the next
 * Validate.
 */
using System.Collections.Generic;
using System.Linq;
using DravaRo.Client.Helpers;
using Xamarin.Forms;

namespace DravaRo.Client.Validations
{
    /// <summary>
    /// A form value with its rules; Validate puts the message of every failing rule in Errors.
    /// </summary>
    public class ValidatableObject<T> : ExtendedObservableObject
    {
        private T value;
        private List<string> errors = new List<string>();
        /// <summary>
        /// Starts true so a field shows no error before its first Validate.
        /// </summary>
        private bool isValid = true;
        private bool isVisible = true;

        /// <summary>
        /// Raised before Value changes, with PropertyChangingWithOldValueArgs&lt;T&gt; holding the
        /// old and the new value.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        public List<IValidationRule<T>> Validations { get; } = new List<IValidationRule<T>>();

        public T Value
        {
            get => value;
            set
            {
                // Setting an equal value raises neither PropertyChanging nor PropertyChanged.
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;

                // Raised before the field is stored, so a handler that reads Value still sees the
                // old one.
                PropertyChanging?.Invoke(this, new PropertyChangingWithOldValueArgs<T>(nameof(Value), this.value, value));
                SetProperty(ref this.value, value);
            }
        }

        public List<string> Errors
        {
            get => errors;
            set => SetProperty(ref errors, value);
        }

        public bool IsValid
        {
            get => isValid;
            set => SetProperty(ref isValid, value);
        }

        public bool IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }

        public bool IsHidden => !IsVisible;

        public bool Validate()
        {
            // Every rule is checked, not only up to the first failure, so Errors holds all failing
            // messages in rule order; with no rules it is empty and the result is true.
            Errors = Validations.Where(rule => !rule.Check(Value)).Select(rule => rule.ValidationMessage).ToList();
            IsValid = !Errors.Any();
            return IsValid;
        }
    }
}
