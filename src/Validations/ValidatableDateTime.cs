using System;

namespace DravaRo.Client.Validations
{
    /// <summary>
    /// A date that may be left empty.
    /// </summary>
    public class ValidatableDateTime : ValidatableObject<DateTime?>
    {
    }
}
