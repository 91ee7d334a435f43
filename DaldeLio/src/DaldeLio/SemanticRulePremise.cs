using System.Collections.Generic;
using Newtonsoft.Json;

namespace DaldeLio
{
    /// <summary>
    /// Clauses of a rule premise and the operators that chain their results.
    /// </summary>
    [JsonObject]
    public class SemanticRulePremise
    {
        public List<SemanticRuleClause> Clauses { get; set; }

        /// <summary>
        /// Operators[i] joins clause i to clause i+1; the engine applies them left to right.
        /// </summary>
        public List<SemanticRuleClauseChainOperatorEnum> Operators { get; set; }
    }
}
