/*
 * Fails only when the date is missing; any date, however early, passes.
 */
using System;

namespace DravaRo.Client.Validations.Rules
{
    public class NullableDateIsNotEmpty : IValidationRule<DateTime?>
    {
        public string ValidationMessage { get; set; }

        public bool Check(DateTime? value) => value.HasValue;
    }
}
