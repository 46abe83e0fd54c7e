/*
 * A group of DataDependencyRule objects joined by one Operator. Every rule is evaluated against
 * the whole data dictionary, and the results are combined recursively from index 0.
 */
using System.Collections.Generic;

namespace DravaRo.Client.Helpers.DependencyRules
{
    public class DataDependencyRuleSet
    {
        public string Operator;
        public List<DataDependencyRule> Rules;
        /// <summary>
        /// An empty Rules list, or an Operator other than "AND" or "OR", gives false.
        /// </summary>
        public bool Evaluate(Dictionary<string, List<string>> data)
        {
            if(Rules.Count > 0)
            {
                if(Operator == "AND")
                {
                    return AndOperator(data, 0);
                }
                else if(Operator == "OR")
                {
                    return OrOperator(data, 0);
                }
            }
            return false;
        }

        /// <summary>
        /// The last rule is evaluated without recursing, and &amp;&amp; skips the remaining rules
        /// once one is false. For three rules returning true, false, true, only the first two run.
        /// </summary>
        private bool AndOperator(Dictionary<string, List<string>> data, int currentindex)
        {
            int nextIndex = currentindex + 1;
            if (Rules.Count > nextIndex)
            {
                return Rules[currentindex].Evaluate(data) && AndOperator(data, nextIndex);
            }
            else
            {
                return Rules[currentindex].Evaluate(data);
            }
            
        }
        /// <summary>
        /// || stops at the first true rule, so later rules are not evaluated. For false, true,
        /// false, the third is skipped.
        /// </summary>
        private bool OrOperator(Dictionary<string, List<string>> data, int currentindex)
        {
            int nextIndex = currentindex + 1;
            if (Rules.Count > nextIndex)
            {
                return Rules[currentindex].Evaluate(data) || OrOperator(data, nextIndex);
            }
            else
            {
                return Rules[currentindex].Evaluate(data);
            }
                
        }
    }
}
