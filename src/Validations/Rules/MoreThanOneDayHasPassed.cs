using System;

namespace DravaRo.Client.Validations.Rules
{
    /// <summary>
    /// The date must come more than one day after Compare; with no Compare or no date it holds.
    /// </summary>
    public class MoreThanOneDayHasPassed : IValidationRule<DateTime?>
    {
        public DateTime? Compare { get; set; }

        public string ValidationMessage { get; set; }

        public bool Check(DateTime? value) => !Compare.HasValue || !value.HasValue || value.Value - Compare.Value > TimeSpan.FromDays(1);
    }
}
