/*
 * A single condition, deserialized from JSON like the example below, that tests one list in a
 * keyed data dictionary. Evaluate looks up the list stored under DataType. It then walks Values
 * recursively with Operator as AND or OR, checking each value for presence (EQUALS) or absence
 * (NOTEQUALS).
 */
using System.Collections.Generic;
using System.Linq;

namespace DravaRo.Client.Helpers.DependencyRules
{
    /* [JSON EXAMPLE]
    {
        "DataType": "Customers",
        "Operator": "AND",
        "ConditionType": "EQUALS",
        "Values":
        [
            "SOLD_TO"
        ]
    },*/
    public class DataDependencyRule
    {
        public string DataType;
        public string Operator;
        public string ConditionType;
        public List<string> Values;
        /// <summary>
        /// Returns false when Values is empty, when data has no DataType key, or when Operator is
        /// neither "AND" nor "OR"; the string comparisons are case-sensitive.
        /// </summary>
        public bool Evaluate(Dictionary<string, List<string>> data)
        {
            if(Values.Count > 0)
            {
                if (data.ContainsKey(DataType))
                {
                    if(Operator == "AND")
                    {
                        return AndOperator(data[DataType], 0);
                    }
                    else if (Operator == "OR")
                    {
                        return OrOperator(data[DataType], 0);
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Recurses from currentindex to the last value; the final index is tested without
        /// recursing, and &amp;&amp; stops at the first failing value. With Values ["A","B"] and
        /// data ["A"], EQUALS gives true &amp;&amp; false = false, and NOTEQUALS gives false, so
        /// NOTEQUALS with AND means none of the values may be present.
        /// </summary>
        private bool AndOperator(List<string> data, int currentindex)
        {
            int nextIndex = currentindex + 1;
            if (ConditionType == "EQUALS")
            {
                if (Values.Count > nextIndex)
                {
                    return data.Contains(Values[currentindex]) && AndOperator(data, nextIndex);
                }
                else
                {
                    return data.Contains(Values[currentindex]);
                }
            }
            else if (ConditionType == "NOTEQUALS")
            {
                if (Values.Count > nextIndex)
                {
                    return !data.Contains(Values[currentindex]) && AndOperator(data, nextIndex);
                }
                else
                {
                    return !data.Contains(Values[currentindex]);
                }
            }
            // Any ConditionType other than "EQUALS" or "NOTEQUALS" makes the rule false.
            return false;
        }
        /// <summary>
        /// Same walk joined with ||, stopping at the first match. With Values ["A","B"] and data
        /// ["A"], EQUALS gives true, and NOTEQUALS gives false || true = true, so NOTEQUALS with OR
        /// means at least one value is absent.
        /// </summary>
        private bool OrOperator(List<string> data, int currentindex)
        {
            int nextIndex = currentindex + 1;
            if (ConditionType == "EQUALS")
            {
                if (Values.Count > nextIndex)
                {
                    return data.Contains(Values[currentindex]) || OrOperator(data, nextIndex);
                }
                else
                {
                    return data.Contains(Values[currentindex]);
                }
            }
            else if (ConditionType == "NOTEQUALS")
            {
                if (Values.Count > nextIndex)
                {
                    return !data.Contains(Values[currentindex]) || OrOperator(data, nextIndex);
                }
                else
                {
                    return !data.Contains(Values[currentindex]);
                }
            }
            return false;
        }
    }
}
