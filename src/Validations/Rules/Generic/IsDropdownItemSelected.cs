using DravaRo.Client.UI;

namespace DravaRo.Client.Validations.Rules.Generic
{
    /// <summary>
    /// A choice must be made, and the blank DropdownItem.EmptyItem is no choice.
    /// </summary>
    public class IsDropdownItemSelected<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value) => value != null && !Equals(value, DropdownItem.EmptyItem);
    }
}
