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
        /// The engine reads only the first entry and applies it between every pair of clauses.
        /// </summary>
        public List<SemanticRuleClauseChainOperatorEnum> Operators { get; set; }
    }
}
