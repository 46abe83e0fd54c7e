/*
 * Tests the data dependency rules at three levels against one data dictionary keyed by data type.
 * The first level is a single rule. The second is a rule set or group that combines its parts by
 * an operator. The third is the evaluator, which runs the groups of one rule type read from a
 * server-shaped JSON field. Every test reads the same `Data` and the two fixed rules below, so
 * each expected flag can be traced by hand against the list `SOLD_TO`, `SHIP_TO`.
 */
using System.Collections.Generic;
using DravaRo.Client.Helpers.DependencyRules;
using DravaRo.Client.Models.Responses.CustomerWizard;
using Newtonsoft.Json;
using Xunit;

namespace DravaRo.Client.Tests
{
    public class DependencyRulesTests
    {
        /// <summary>
        /// Every rule built here names "Customers" as its data type, so it is checked against this
        /// two-item list.
        /// </summary>
        private static readonly Dictionary<string, List<string>> Data = new Dictionary<string, List<string>>
        {
            { "Customers", new List<string> { "SOLD_TO", "SHIP_TO" } }
        };

        /// <summary>
        /// The values are copied into a new list, so calling it with no values gives a rule with an
        /// empty value list rather than null.
        /// </summary>
        private static DataDependencyRule Rule(string op, string condition, params string[] values) =>
            new DataDependencyRule { DataType = "Customers", Operator = op, ConditionType = condition, Values = new List<string>(values) };

        /// <summary>
        /// `True` holds because `SOLD_TO` is in the data, and `False` fails because `PAYER` is not;
        /// the combination tests below rely on these fixed outcomes.
        /// </summary>
        private static readonly DataDependencyRule True = Rule("AND", "EQUALS", "SOLD_TO");
        private static readonly DataDependencyRule False = Rule("AND", "EQUALS", "PAYER");

        /// <summary>
        /// AND with EQUALS needs every value present, so `SOLD_TO`, `PAYER` fails on `PAYER`. OR
        /// with EQUALS needs one value present. With NOTEQUALS, AND needs every value absent and OR
        /// needs one absent, so `SOLD_TO`, `PAYER` holds under OR through `PAYER`. The unknown
        /// operator XOR, the unknown condition LIKE and an empty value list all give false.
        /// </summary>
        [Theory]
        [InlineData("AND", "EQUALS", true, "SOLD_TO", "SHIP_TO")]
        [InlineData("AND", "EQUALS", false, "SOLD_TO", "PAYER")]
        [InlineData("AND", "EQUALS", false, "PAYER", "SOLD_TO")]
        [InlineData("OR", "EQUALS", true, "PAYER", "SHIP_TO")]
        [InlineData("OR", "EQUALS", false, "PAYER", "BILL_TO")]
        [InlineData("AND", "NOTEQUALS", true, "PAYER", "BILL_TO")]
        [InlineData("AND", "NOTEQUALS", false, "PAYER", "SHIP_TO")]
        [InlineData("OR", "NOTEQUALS", true, "SOLD_TO", "PAYER")]
        [InlineData("OR", "NOTEQUALS", false, "SOLD_TO", "SHIP_TO")]
        [InlineData("XOR", "EQUALS", false, "SOLD_TO")]
        [InlineData("AND", "LIKE", false, "SOLD_TO")]
        [InlineData("OR", "EQUALS", false)]
        public void RuleChecksEveryValueUnderItsOperatorAndCondition(string op, string condition, bool expected, params string[] values)
        {
            // The expected flag comes before the values because a params array must be the last
            // parameter.
            Assert.Equal(expected, Rule(op, condition, values).Evaluate(Data));
        }

        /// <summary>
        /// NOTEQUALS on a value the data lacks would hold, but the dictionary has no "Segments"
        /// key, so the rule still gives false.
        /// </summary>
        [Fact]
        public void RuleOnDataTheFormLacksIsFalse()
        {
            var rule = Rule("AND", "NOTEQUALS", "SOLD_TO");
            rule.DataType = "Segments";

            Assert.False(rule.Evaluate(Data));
        }

        /// <summary>
        /// Both the set and the group hold a false part followed by a true part. AND gives false,
        /// OR gives true and the unknown XOR gives false. Each inner set of the group wraps one
        /// rule under AND, so it evaluates like that rule.
        /// </summary>
        [Theory]
        [InlineData("AND", false)]
        [InlineData("OR", true)]
        [InlineData("XOR", false)]
        public void RuleSetAndGroupCombineTheirPartsByOperator(string op, bool expected)
        {
            var set = new DataDependencyRuleSet { Operator = op, Rules = new List<DataDependencyRule> { False, True } };
            var group = new DataDependencyRuleSetGroup
            {
                Operator = op,
                RuleSets = new List<DataDependencyRuleSet>
                {
                    new DataDependencyRuleSet { Operator = "AND", Rules = new List<DataDependencyRule> { True } },
                    new DataDependencyRuleSet { Operator = "AND", Rules = new List<DataDependencyRule> { False } }
                }
            };

            Assert.Equal(expected, set.Evaluate(Data));
            Assert.Equal(expected, group.Evaluate(Data));
        }

        /// <summary>
        /// Even under OR, an empty rule list or set list evaluates to false.
        /// </summary>
        [Fact]
        public void EmptyRuleSetAndGroupAreFalse()
        {
            Assert.False(new DataDependencyRuleSet { Operator = "OR", Rules = new List<DataDependencyRule>() }.Evaluate(Data));
            Assert.False(new DataDependencyRuleSetGroup { Operator = "OR", RuleSets = new List<DataDependencyRuleSet>() }.Evaluate(Data));
        }

        [Fact]
        public void EvaluatorRunsTheGroupOfTheRuleTypeAsTheServerSendsIt()
        {
            // The JSON goes through Newtonsoft deserialization, so the test also checks that the
            // server's property names map onto the model.
            var field = JsonConvert.DeserializeObject<CustomerExtendedDataValue>(@"{
                ""ComponentID"": 7,
                ""DataDependencyRule"": { ""RuleSetGroups"": [ {
                    ""RuleType"": ""Visibility"", ""Operator"": ""AND"",
                    ""RuleSets"": [ { ""Operator"": ""OR"", ""Rules"": [
                        { ""DataType"": ""Customers"", ""Operator"": ""AND"", ""ConditionType"": ""EQUALS"", ""Values"": [ ""SHIP_TO"" ] } ] } ] } ] }
            }");
            // The evaluator receives the group list taken straight from the deserialized field.
            var evaluator = new DataDependencyRuleEvaluator { RuleSetGroups = field.DataDependencyRule.RuleSetGroups };

            // The one rule asks for `SHIP_TO`. It holds on `Data`, fails when the "Customers" list
            // is empty, and an evaluator with no groups gives false.
            Assert.True(evaluator.Evaluate(Data, RuleTypes.Visibility));
            Assert.False(evaluator.Evaluate(new Dictionary<string, List<string>> { { "Customers", new List<string>() } }, RuleTypes.Visibility));
            Assert.False(new DataDependencyRuleEvaluator { RuleSetGroups = new List<DataDependencyRuleSetGroup>() }.Evaluate(Data, RuleTypes.Visibility));
        }
    }
}
