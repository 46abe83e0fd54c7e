using System.Collections.Generic;
using System.Linq;

namespace DravaRo.Client.Helpers.DependencyRules
{
    /// <summary>
    /// Combines its rule sets with AND or OR; an empty list or unknown operator gives false.
    /// </summary>
    public class DataDependencyRuleSetGroup
    {
        public RuleTypes RuleType;
        public string Operator;
        public List<DataDependencyRuleSet> RuleSets;

        public bool Evaluate(Dictionary<string, List<string>> data)
        {
            if (RuleSets.Count > 0)
            {
                if (Operator == "AND")
                {
                    return RuleSets.All(x => x.Evaluate(data));
                }
                else if (Operator == "OR")
                {
                    return RuleSets.Any(x => x.Evaluate(data));
                }
            }
            return false;
        }
    }
}
