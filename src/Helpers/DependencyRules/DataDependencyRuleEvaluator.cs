/*
 * Entry point for dependency checks: picks the first rule-set group whose RuleType equals the
 * requested type and returns that group's result on the data.
 */
using System.Collections.Generic;
using System.Linq;

namespace DravaRo.Client.Helpers.DependencyRules
{
    public class DataDependencyRuleEvaluator
    {
        public List<DataDependencyRuleSetGroup> RuleSetGroups;

        public bool Evaluate(Dictionary<string, List<string>> data, RuleTypes ruletype)
        {
            if(RuleSetGroups.Count > 0)
            {
                var ruleSetGroup = RuleSetGroups.Where(x => x.RuleType == ruletype).FirstOrDefault();
                if(ruleSetGroup != null)
                {
                    return ruleSetGroup.Evaluate(data);
                }
            }
            // An empty group list, or no group of the requested type, yields false.
            return false;
        }

    }
}
