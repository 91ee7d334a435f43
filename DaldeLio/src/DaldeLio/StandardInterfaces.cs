using System.Collections.Generic;

namespace DaldeLio
{
    /// <summary>
    /// Anything a semantic rule can name as its subject or scope: a loop, segment or element.
    /// </summary>
    public interface ISemanticSubject
    {
        string UniqueId { get; set; }
    }

    /// <summary>
    /// A part of a standard that can be looked up by its UniqueId, together with everything below it.
    /// </summary>
    public interface IUniqueEntity : ISemanticSubject
    {
        string VariableName { get; set; }
        string GenerateVariableName();
        IUniqueEntity Find(string uniqueId);
        IEnumerable<IUniqueEntity> FindAll(string uniqueId);
        IEnumerable<IUniqueEntity> GetAllUniqueSubEntities();
    }

    public interface IIdentifiable
    {
        string ID { get; set; }
    }

    public interface ISituationalEntity
    {
        bool NotUsed { get; set; }
    }

    public interface IOrdered
    {
        int Ordinal { get; set; }
        string OrdinalPath { get; set; }
        int CalculateOrdinal();
        string CalculateOrdinalPath();
    }

    public interface IHaveRequirement
    {
        RequirementEnum Requirement { get; }
        bool Required { get; }
    }

    /// <summary>
    /// Holder of syntax rules (a segment or a composite element); rule texts are prefixed with its ID.
    /// </summary>
    public interface ISyntaxRuleParent
    {
        string ID { get; set; }
    }

    public interface IPositionalElement
    {
        int Position { get; set; }
    }

    /// <summary>
    /// A child of a loop or transaction set: a segment or a loop.
    /// </summary>
    public interface IEdiPart : IUniqueEntity
    {
        string ID { get; set; }
        LoopStandard ParentLoop { get; }
        bool Required { get; }
    }

    /// <summary>
    /// Something holding segments and loops: a loop, a table or the transaction set itself.
    /// </summary>
    public interface IEdiContainer : IUniqueEntity, IEnumerable<IEdiPart>
    {
        string ID { get; set; }
        bool Required { get; }
        bool Root { get; }
        List<SegmentStandard> AllSegments { get; }
        List<LoopStandard> AllTopLevelLoops { get; }
    }
}
