namespace DaldeLio
{
    public enum RequirementEnum
    {
        Mandatory,
        Optional
    }

    /// <summary>
    /// X12 data element types; Nn is numeric with n implied decimals, R a decimal number.
    /// </summary>
    public enum ElementTypeEnum
    {
        AN,
        ID,
        DT,
        TM,
        R,
        B,
        N0,
        N1,
        N2,
        N3,
        N4,
        N5,
        N6,
        N7,
        N8,
        N9
    }

    /// <summary>
    /// X12 syntax rule types: R, C, E, L and P.
    /// </summary>
    public enum RuleTypeEnum
    {
        Required,
        Conditional,
        Exclusion,
        ListConditional,
        Paired
    }

    public enum SemanticRuleOperatorEnum
    {
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        Contains,
        NotContains,
        StartsWith,
        EndsWith,
        InList,
        NotInList,
        HasValue,
        HasNoValue,
        Exists,
        NotExists
    }

    public enum SemanticContextEnum
    {
        Premise,
        Conclusion
    }

    public enum SemanticRuleClauseChainOperatorEnum
    {
        And,
        Or
    }
}
