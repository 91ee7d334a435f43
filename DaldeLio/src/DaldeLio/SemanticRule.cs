/*
 * Models an "If … Then …" rule. The premise is a list of clauses joined by operators, and the
 * conclusion is one clause whose subject is the parent passed to the constructor.
 * SemanticRule.ToString renders the premise clauses in Premise context and the conclusion in
 * Conclusion context. The same operator therefore reads "equals" in the premise and "should equal"
 * in the conclusion. SemanticRuleClause renders its subject, operator phrase and object, and
 * OperatorRequiresObject decides whether the object is appended. Instances are identified by GUID
 * strings through the IUniqueEntity members.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DaldeLio
{

    [JsonObject]
    public class SemanticRule : ISituationalEntity, IUniqueEntity
    {
        public string ScopeId { get; set; }
        public bool NotUsed { get; set; }
        public SemanticRulePremise Premise { get; set; } = new SemanticRulePremise();
        public string ParentId { get; set; }
        public SemanticRuleConclusion Conclusion { get; set; } = new SemanticRuleConclusion();
        /// <summary>
        /// Leaves UniqueId, VariableName and ParentId unset and does not create the conclusion
        /// clause; only the parent-taking constructor fills these in.
        /// </summary>
        public SemanticRule()
        {
        }
        /// <summary>
        /// Ties the rule to its parent twice: ParentId and the conclusion's SubjectId both take
        /// Parent.UniqueId. One new GUID becomes both UniqueId and VariableName.
        /// </summary>
        public SemanticRule(ISemanticSubject Parent)
        {
            ParentId = Parent.UniqueId;
            VariableName = UniqueId = Guid.NewGuid().ToString();
            NotUsed = false;
            // These guards fill any clause or collection the premise and conclusion types leave
            // null, so ToString and later edits can index into them.
            if (Conclusion.Clause == null) Conclusion.Clause = new SemanticRuleClause();
            if (Premise.Clauses == null) Premise.Clauses = new List<SemanticRuleClause>();
            if (Premise.Operators == null) Premise.Operators = new List<SemanticRuleClauseChainOperatorEnum>();

            Conclusion.Clause.SubjectId = Parent.UniqueId;
            // The conclusion's displayed subject is the parent's ToString at construction time;
            // later changes to the parent's text are not reflected here.
            Conclusion.Clause.SubjectName = Parent.ToString();
        }
        public override string ToString()
        {
            // The "!= true" test covers a null Premise, null Clauses and an empty list alike, all
            // giving the placeholder text.
            if (Premise?.Clauses?.Any() != true)
                return "Incomplete Semantic Rule...";

            var str = new System.Text.StringBuilder();
            //For Premise Clauses
            str.Append("If ");
            for (int i = 0; i < Premise.Clauses.Count; i++)
            {
                str.Append(Premise.Clauses[i].ToString(SemanticContextEnum.Premise.ToString(), null));

                // Operators[i] joins clause i to clause i+1. With two clauses and one operator,
                // the result is clause0, " op ", clause1, " ", then "Then ". A missing operator
                // falls back to a single space, which also separates the last clause from "Then".
                // Operators print as enum names.
                if (Premise.Operators?.Count > i)
                    str.Append($" {Premise.Operators[i]} ");
                else str.Append(" ");
            }

            //For Conclusion Clause
            str.Append("Then ");
            str.Append(Conclusion.Clause.ToString(SemanticContextEnum.Conclusion.ToString(), null));
            return str.ToString();
        }
        #region IUniqueEntity Members
        public string UniqueId { get; set; }
        public string VariableName { get; set; }
        /// <summary>
        /// A rule reports only itself as a sub-entity, so Find and FindAll match the rule's own
        /// UniqueId and never search its clauses.
        /// </summary>
        public IEnumerable<IUniqueEntity> GetAllUniqueSubEntities() => new[] { this };
        public string GenerateVariableName() => "Semantic Rule!";
        public IUniqueEntity Find(string uniqueId) => (UniqueId == uniqueId) ? this : null;
        public IEnumerable<IUniqueEntity> FindAll(string uniqueId) => (UniqueId == uniqueId) ? new List<IUniqueEntity>() { this } : new List<IUniqueEntity>();

        #endregion
    }
    [JsonObject]
    public class SemanticRuleClause : IUniqueEntity
    {
        public SemanticRuleOperatorEnum? Operator { get; set; }
        public string SubjectId { get; set; }
        public string SubjectName { get; set; }
        public object Object { get; set; }

        /// <summary>
        /// Each clause gets its own GUID when created; a deserialized value replaces it.
        /// </summary>
        public string UniqueId { get; set; } = Guid.NewGuid().ToString();
        public string VariableName { get; set; } = "Semantic Clause";
        public SemanticRuleClause()
        {
        }
        /// <summary>
        /// Copies the subject's id and current display text; Operator and Object stay unset until
        /// assigned.
        /// </summary>
        public SemanticRuleClause(ISemanticSubject subject)
        {
            SubjectId = subject.UniqueId;
            SubjectName = subject.ToString();
        }

        // IUniqueEntity members
        public IEnumerable<IUniqueEntity> GetAllUniqueSubEntities() => new[] { this };
        public string GenerateVariableName() => ToString();
        public string GenerateString(SemanticContextEnum context)
        {
            StringBuilder sb = new StringBuilder();

            // A subject ending in "->" has spaces, dashes and '>' trimmed from both ends. For
            // example, "Loop 2000A ->" becomes "Loop 2000A".
            if (SubjectName.EndsWith("->"))
                sb.Append(SubjectName.Trim(' ', '-', '>'));
            else sb.Append(SubjectName);

            // Without an operator, the clause renders as just the subject name.
            if (Operator.HasValue)
            {
                if (OperatorRequiresObject(Operator.Value))
                {
                    string objectStr = FormatObject(Object);
                    // Object-taking operators quote the formatted object, as in: Amount equals
                    // "5".
                    sb.Append($" {OperatorToString(Operator.Value, context)} \"{objectStr}\"");
                }
                else
                {
                    sb.Append($" {OperatorToString(Operator.Value, context)}");
                }
            }

            return sb.ToString();
        }

        private string FormatObject(object obj)
        {
            // Strings are excluded because they are also IEnumerable of chars. Other sequences
            // render as "[a, b, c]" using each item's ToString.
            if (obj is System.Collections.IEnumerable enumerable && !(obj is string))
            {
                var items = enumerable.Cast<object>().Select(item => item.ToString());
                return "[" + string.Join(", ", items) + "]";
            }
            else if (obj is LoopStandard)
            {
                // Loops use their "long" format rather than the default ToString.
                return (obj as LoopStandard).ToString("long", null);
            }
            // A null object renders as an empty string, so the clause shows "".
            return obj?.ToString() ?? string.Empty;
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            SemanticContextEnum context = SemanticContextEnum.Premise;
            // Only a format equal to Conclusion's enum name selects Conclusion; null, empty or any
            // other text gives Premise.
            if (!string.IsNullOrEmpty(format) && format == SemanticContextEnum.Conclusion.ToString())
                context = SemanticContextEnum.Conclusion;

            return GenerateString(context);
        }

        public override string ToString() => ToString(null, null);
        public IUniqueEntity Find(string uniqueId) => (UniqueId == uniqueId) ? this : null;
        public IEnumerable<IUniqueEntity> FindAll(string uniqueId) => (UniqueId == uniqueId) ? new List<IUniqueEntity>() { this } : new List<IUniqueEntity>();

        /// <summary>
        /// Exists, NotExists, HasValue and HasNoValue test presence only, so they take no object.
        /// Every other value, including any not listed, reports true.
        /// </summary>
        public static bool OperatorRequiresObject(SemanticRuleOperatorEnum Operator)
        {
            switch (Operator)
            {
                case SemanticRuleOperatorEnum.Exists:
                case SemanticRuleOperatorEnum.NotExists:
                case SemanticRuleOperatorEnum.HasValue:
                case SemanticRuleOperatorEnum.HasNoValue:
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Each operator has a descriptive premise phrase and a prescriptive conclusion phrase.
        /// Exists and NotExists use "must", and the rest use "should". An unlisted value throws
        /// ArgumentException.
        /// </summary>
        private string OperatorToString(SemanticRuleOperatorEnum op, SemanticContextEnum context = SemanticContextEnum.Premise)
        {
            switch (op)
            {
                case SemanticRuleOperatorEnum.Equal:
                    return context == SemanticContextEnum.Premise ? "equals" : "should equal";
                case SemanticRuleOperatorEnum.NotEqual:
                    return context == SemanticContextEnum.Premise ? "does not equal" : "should not equal";
                case SemanticRuleOperatorEnum.GreaterThan:
                    return context == SemanticContextEnum.Premise ? "is greater than" : "should be greater than";
                case SemanticRuleOperatorEnum.LessThan:
                    return context == SemanticContextEnum.Premise ? "is less than" : "should be less than";
                case SemanticRuleOperatorEnum.GreaterThanOrEqual:
                    return context == SemanticContextEnum.Premise ? "is greater than or equal to" : "should be greater than or equal to";
                case SemanticRuleOperatorEnum.LessThanOrEqual:
                    return context == SemanticContextEnum.Premise ? "is less than or equal to" : "should be less than or equal to";
                case SemanticRuleOperatorEnum.Contains:
                    return context == SemanticContextEnum.Premise ? "contains" : "should contain";
                case SemanticRuleOperatorEnum.NotContains:
                    return context == SemanticContextEnum.Premise ? "does not contain" : "should not contain";
                case SemanticRuleOperatorEnum.StartsWith:
                    return context == SemanticContextEnum.Premise ? "starts with" : "should start with";
                case SemanticRuleOperatorEnum.EndsWith:
                    return context == SemanticContextEnum.Premise ? "ends with" : "should end with";
                case SemanticRuleOperatorEnum.InList:
                    return context == SemanticContextEnum.Premise ? "is in list" : "should be in list";
                case SemanticRuleOperatorEnum.NotInList:
                    return context == SemanticContextEnum.Premise ? "is not in list" : "should not be in list";
                case SemanticRuleOperatorEnum.HasValue:
                    return context == SemanticContextEnum.Premise ? "has value" : "should have value";
                case SemanticRuleOperatorEnum.HasNoValue:
                    return context == SemanticContextEnum.Premise ? "has no value" : "should not have value";
                case SemanticRuleOperatorEnum.Exists:
                    return context == SemanticContextEnum.Premise ? "exists" : "must exist";
                case SemanticRuleOperatorEnum.NotExists:
                    return context == SemanticContextEnum.Premise ? "does not exist" : "must not exist";
                default:
                    throw new ArgumentException("Invalid operator type", nameof(op));
            }
        }
    }
    /// <summary>
    /// Holds the single clause a rule asserts. Clause starts null here and is only created by the
    /// SemanticRule constructor that takes a parent.
    /// </summary>
    [JsonObject]
    public class SemanticRuleConclusion
    {
        public SemanticRuleClause Clause { get; set; }
        public SemanticRuleConclusion()
        { }
    }
}
