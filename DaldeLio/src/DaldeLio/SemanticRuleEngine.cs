using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    /// <summary>
    /// Extension methods that apply a semantic rule to a parsed file tree and return one error per
    /// scope node that meets the premise but fails the conclusion.
    /// </summary>
    public static class SemanticRuleEngine
    {
        public static List<EdiError> Evaluate(this SemanticRule rule, LoopTreeRoot fileTree)
        {
            // A null tree is a caller error and throws, while a rule without a scope returns an
            // empty list instead.
            if (fileTree == null) throw new Exception("File tree is null at Evaluate SemanticRuleEngine");

            var applicableScopeNodes = new List<LoopTreeNode>();

            if (rule.ScopeId == null) return new List<EdiError>();

            //Start by identifying all file tree nodes in the scope of the entity selected as the context of the rule.
            //Loop through all those file tree nodes, remove any that fail to match the rule premise
            //Raise issues for any remaining nodes that match the premise but not the conclusion.

            if (rule.ScopeId != fileTree.Root.Data.UniqueId && fileTree.GetContainingLoops(fileTree.Root.Data.Find(rule.ScopeId)) != null)
            {
                // Get the applicable loop or segment of the rule.
                applicableScopeNodes.AddRange(fileTree.GetContainingLoops(fileTree.Root.Data.Find(rule.ScopeId)));
            }

            // If there is no loop or segment, just grab the root node to search from top to bottom
            if (!applicableScopeNodes.Any()) applicableScopeNodes.Add(fileTree.Root);

            // Iterates over a copy because nodes that fail the premise are removed from the live
            // list inside the loop.
            foreach (var scopeNode in applicableScopeNodes.ToList())
            {
                // A premise with no clauses yields no errors at all, not even for scope nodes
                // already collected.
                if (!rule.Premise.Clauses.Any()) return new List<EdiError>();

                var clauseResults = rule.Premise.Clauses?.Select(clause => EvaluateClause(clause, scopeNode)).ToList();

                // Operators[i] joins the result so far to clause i+1, left to right. A single
                // clause needs no operator at all.
                var operatorIndex = 0;
                var premiseResult = clauseResults?.Aggregate((a, b) => rule.Premise.Operators[operatorIndex++] == SemanticRuleClauseChainOperatorEnum.And ? a && b : a || b);

                // If the current file loop or segment does not fit the premise, it is not applicable at all. Continue to the next loop or segment
                if (premiseResult == false)
                    applicableScopeNodes.Remove(scopeNode);
            }

            // If no applicable segments or loops are found, then skip. Rule premise is not met at all
            if (!applicableScopeNodes.Any()) return new List<EdiError>();

            var ruleFailures = new List<EdiError>();

            foreach (var scopeNode in applicableScopeNodes)
            {
                // The conclusion is evaluated before the location lookup so a failure can still be
                // reported when no segment is found.
                var conclusion = EvaluateClause(rule.Conclusion.Clause, scopeNode);

                var subject = scopeNode.Data.Find(rule.Conclusion.Clause.SubjectId);

                // Stays null when neither subject nor object can be located in this node; the
                // error is then created without a segment.
                Segment locationSegment = null;

                /* Find the location segment 
                    This is the best way to find the exact location for markup and file source view
                    This is to provide more accurate result*/
                if (subject is ElementStandard element)
                    locationSegment = scopeNode.GetElementsWithSegments(element).FirstOrDefault().Key;
                else if (subject is SegmentStandard segment)
                    locationSegment = scopeNode.GetSegments(segment).FirstOrDefault().Value;
                else if (subject is LoopStandard loop && scopeNode.GetLoops(loop).Any())
                    locationSegment = scopeNode.GetLoops(loop).FirstOrDefault().AllSegments.FirstOrDefault().Value;

                // Falls back to the clause object when the subject gives no segment, so the error
                // points at whichever side is present in the file.
                if (locationSegment == null)
                {
                    if (rule.Conclusion.Clause.Object is ElementStandard objectElement)
                        locationSegment = scopeNode.GetElementsWithSegments(objectElement).FirstOrDefault().Key;
                    else if (rule.Conclusion.Clause.Object is SegmentStandard objectSegment)
                        locationSegment = scopeNode.GetSegments(objectSegment).FirstOrDefault().Value;
                    else if (rule.Conclusion.Clause.Object is LoopStandard objectLoop && scopeNode.GetLoops(objectLoop).Any())
                        locationSegment = scopeNode.GetLoops(objectLoop).FirstOrDefault().AllSegments.FirstOrDefault().Value;
                }

                if (!conclusion)
                    ruleFailures.Add(EdiErrorFactory.Snip4Line.CreateSemanticRuleViolationError(rule, scopeNode, locationSegment));
            }
            return ruleFailures;
        }

        /// <summary>
        /// Tests one clause against a scope node. A subject id not found under the node makes the
        /// clause false rather than throwing.
        /// </summary>
        private static bool EvaluateClause(SemanticRuleClause clause, LoopTreeNode scopeNode)
        {
            var subject = scopeNode.Data.Find(clause.SubjectId);

            if (subject == null) return false;

            switch (subject)
            {
                case SegmentStandard subjectSegment:
                    switch (clause.Operator)
                    {
                        case SemanticRuleOperatorEnum.Exists:
                            return scopeNode.SegmentExists(subjectSegment);
                        case SemanticRuleOperatorEnum.NotExists:
                            return !scopeNode.SegmentExists(subjectSegment);
                    }

                    // Segment and loop subjects support only Exists and NotExists; any other
                    // operator falls through to the final throw.
                    break;
                case LoopStandard subjectLoop:
                    switch (clause.Operator)
                    {
                        case SemanticRuleOperatorEnum.Exists:
                            return scopeNode.LoopExists(subjectLoop);
                        case SemanticRuleOperatorEnum.NotExists:
                            return !scopeNode.LoopExists(subjectLoop);
                    }

                    break;
                case ElementStandard subjectElement:
                    // Only the first occurrence of the element in the scope is compared, so
                    // repeats of it are ignored.
                    var subjectFirstValue = scopeNode.GetElementsWithSegments(subjectElement).FirstOrDefault().Value;

                    // Without an object only HasValue and HasNoValue are answered; other operators
                    // go on and reach the object calls below.
                    if (clause.Object == null)
                        switch (clause.Operator)
                        {
                            case SemanticRuleOperatorEnum.HasValue:
                                // Whitespace counts as no value, so "  " fails HasValue and passes
                                // HasNoValue.
                                return !string.IsNullOrEmpty(subjectFirstValue) && !string.IsNullOrWhiteSpace(subjectFirstValue);
                            case SemanticRuleOperatorEnum.HasNoValue:
                                return string.IsNullOrEmpty(subjectFirstValue) || string.IsNullOrWhiteSpace(subjectFirstValue);
                        }

                    // Numeric comparisons need both sides to parse as float; if either does not,
                    // every ordering operator returns false rather than falling back to text.
                    var subjectIsValueNumeric = float.TryParse(subjectFirstValue, out var subjectValueNumeric);
                    var clauseObjectIsNumeric = float.TryParse(clause.Object.ToString(), out var clauseObjectNumeric);
                    // A comma splits the object into a trimmed list for InList, so "A, B" matches
                    // "A" or "B". Without a comma the whole object is a single entry.
                    var clauseObjectMultipleValues = clause.Object.ToString().Contains(',') ? clause.Object.ToString().Split(new char[] {','}).Select(i => i.Trim()).ToList() : new List<string> {clause.Object.ToString()};
                    var clauseObjectString = clause.Object.ToString();

                    switch (clause.Operator)
                    {
                        case SemanticRuleOperatorEnum.Equal:
                            // Equality is exact and case-sensitive, with no trimming of the
                            // element value.
                            return subjectFirstValue == clauseObjectString;
                        case SemanticRuleOperatorEnum.NotEqual:
                            return subjectFirstValue != clauseObjectString;
                        case SemanticRuleOperatorEnum.GreaterThan:
                            return subjectIsValueNumeric && clauseObjectIsNumeric && subjectValueNumeric > clauseObjectNumeric;
                        case SemanticRuleOperatorEnum.LessThan:
                            return subjectIsValueNumeric && clauseObjectIsNumeric && subjectValueNumeric < clauseObjectNumeric;
                        case SemanticRuleOperatorEnum.GreaterThanOrEqual:
                            return subjectIsValueNumeric && clauseObjectIsNumeric && subjectValueNumeric >= clauseObjectNumeric;
                        case SemanticRuleOperatorEnum.LessThanOrEqual:
                            return subjectIsValueNumeric && clauseObjectIsNumeric && subjectValueNumeric <= clauseObjectNumeric;
                        case SemanticRuleOperatorEnum.Contains:
                            // An element absent in this scope has no first value, so it neither
                            // contains, starts nor ends with the object.
                            return subjectFirstValue?.Contains(clauseObjectString) == true;
                        case SemanticRuleOperatorEnum.NotContains:
                            return subjectFirstValue?.Contains(clauseObjectString) != true;
                        case SemanticRuleOperatorEnum.StartsWith:
                            return subjectFirstValue?.StartsWith(clauseObjectString) == true;
                        case SemanticRuleOperatorEnum.EndsWith:
                            return subjectFirstValue?.EndsWith(clauseObjectString) == true;
                        case SemanticRuleOperatorEnum.InList:
                            return clauseObjectMultipleValues.Contains(subjectFirstValue);
                        case SemanticRuleOperatorEnum.NotInList:
                            return !clauseObjectMultipleValues.Contains(subjectFirstValue);
                    }

                    break;

                default:
                    throw new NotImplementedException("Invalid subject type at the EvaluateClause switch");
            }

            // Reached when an operator does not fit the subject type, such as GreaterThan on a
            // segment.
            throw new NotImplementedException("Invalid clause parameters at the EvaluateClause switch");
        }
    }
}
