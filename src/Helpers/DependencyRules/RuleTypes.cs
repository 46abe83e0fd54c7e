namespace DravaRo.Client.Helpers.DependencyRules
{
    /// <summary>
    /// What a rule set group decides about the field that carries it.
    /// </summary>
    public enum RuleTypes
    {
        Visibility
    }
}
