using DravaRo.Client.UI;

namespace DravaRo.Client.Validations.Rules.Generic
{
    /// <summary>
    /// The same check for a picker's choice: no choice, or the blank EmptyItem, fails.
    /// </summary>
    public class IsElementSelectedFromCollectionRule : IsDropdownItemSelected<DropdownItem>
    {
    }
}
