namespace DravaRo.Client.Validations.Rules.Generic
{
    /// <summary>
    /// The value must be given and must not be blank text.
    /// </summary>
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value) => value != null && !string.IsNullOrWhiteSpace(value.ToString());
    }
}
