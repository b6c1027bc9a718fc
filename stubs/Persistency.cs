// Stand-in for the host's API (not the host itself): what the host calls on a persistency
// provider, its visitors and mergers, and the validation issues they report.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Vector.CANoe.FunctionBus.Editing;

namespace Vector.CANoe.FunctionBus.Persistency
{
  /// <summary>
  /// A plug-in that loads, stores, visits and merges data of its own beside the library.
  /// </summary>
  public interface IAdditionalPersistencyProvider
  {
    DefinitionProvider ProviderType { get; }
    Type[] Types { get; }
    object GetParseActions();
    void InitializeForLoad(ILibraryPart part, List<Action> actions, List<Action> laterActions, object objectFromPath,
      Dictionary<object, string> pathFromObject);
    void InitializeForSave(ILibraryPart part);
    FunctionBusLibraryResult LoadAdditionalInfoFromFile(out IProviderSpecificInfo node, XElement element,
      out List<IValidationIssue> issues);
    FunctionBusLibraryResult StoreAdditionalInfoToFile(IProviderSpecificInfo node, XmlWriter xmlWriter,
      out List<IValidationIssue> issues);
    IAdditionalInfoVisitor CreateVisitor(ILibraryVisitor visitor, VisitPhase phase, List<IValidationIssue> issues);
    IMerger CreateMerger(Dictionary<DefinitionProvider, IMerger> providerMergers, List<Action> actions,
      List<Action> laterActions, object objectsFromPath, Dictionary<object, string> pathFromObject,
      List<ConflictInfo> conflicts, List<IValidationIssue> issues);
  }

  /// <summary>
  /// The phases in which the host visits the library, in the order it runs them.
  /// </summary>
  public enum VisitPhase
  {
    PreflightCheck,
    ExplicitReferenceResets,
    Export,
    Validate
  }

  public interface ILibraryVisitor
  {
    IFunctionBusLibrary Library { get; }
    ILibraryPart LibraryPart { get; }
    void PreVisit(object node);
    void PostVisit(object node);
    void Visit(IFunctionBusObject node);
  }

  /// <summary>
  /// The host's own visitor, that a provider's visitor wraps.
  /// </summary>
  public class LibraryVisitor : ILibraryVisitor
  {
    public IFunctionBusLibrary Library { get; set; }
    public ILibraryPart LibraryPart { get; set; }

    public virtual void PreVisit(object node)
    {
    }

    public virtual void PostVisit(object node)
    {
    }

    public virtual void Visit(IFunctionBusObject node)
    {
    }
  }

  /// <summary>
  /// A provider's visitor: the host hands it the phase data, then every core object and every
  /// object of the provider.
  /// </summary>
  public interface IAdditionalInfoVisitor
  {
    void SetVisitorSpecificData(object data);
    void VisitCoreObject(IFunctionBusObject coreObject);
    void VisitAdditionalInfoObject(IFBModelObject node);
  }

  public enum SeverityLevel
  {
    Warning,
    Error
  }

  public enum IssueType
  {
    InternalError,
    WrongElementForPath,
    UnknownElement,
    InvalidValue,
    MissingValue,
    UnresolvedReference,
    IntegritySpec,
    ManagementSpec
  }

  public interface IAutoFix
  {
    Action Action { get; }
    string Description { get; }
  }

  public class AutoFix : IAutoFix
  {
    public Action Action { get; set; }
    public string Description { get; set; }
  }

  public interface IValidationIssue
  {
    SeverityLevel Severity { get; }
    IssueType Type { get; }
    string Description { get; }
    List<IFBModelObject> AffectedElements { get; }
    List<IAutoFix> AutoFixes { get; }
  }

  public class ValidationIssue : IValidationIssue
  {
    public SeverityLevel Severity { get; set; }
    public IssueType Type { get; set; }
    public string Description { get; set; }
    public List<IFBModelObject> AffectedElements { get; set; } = new List<IFBModelObject>();
    public List<IAutoFix> AutoFixes { get; set; } = new List<IAutoFix>();
  }

  /// <summary>
  /// How a merge came out; a stronger result outweighs a weaker one.
  /// </summary>
  public enum MergeResult
  {
    NoChanges,
    ORIGINAL,
    Changes,
    Conflict
  }

  /// <summary>
  /// A property that incoming and local changed in different ways.
  /// </summary>
  public class ConflictInfo
  {
    public string Path { get; set; }
    public object Original { get; set; }
    public object Incoming { get; set; }
    public object Local { get; set; }
  }

  /// <summary>
  /// Decides a conflict: returns the value to take.
  /// </summary>
  public interface IConflictHandler
  {
    object Resolve(ConflictInfo conflict);
  }

  /// <summary>
  /// A provider's three-way merger, cloner and comparer of its own objects.
  /// </summary>
  public interface IMerger
  {
    bool CompareAdditionalInfoObjects(IFBModelObject first, IFBModelObject second, bool deepCompare);
    IFBModelObject CloneAdditionalInfoObject(IFBModelObject additionalInfoObject);
    MergeResult MergeAdditionalInfoObjects(IFBModelObject original, IFBModelObject incoming, IFBModelObject local,
      out IFBModelObject merged, IFBModelObject parentObject, string path, IConflictHandler conflictHandler);
    void SetTargetPart(ILibraryPart part);
  }
}
