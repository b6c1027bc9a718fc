/*
 * Plugs the abstract binding types into the generic three-way merge as an IMerger: each of the
 * three provider hooks checks the runtime type of its argument against the same five binding
 * interfaces, in the same order, and hands the object to a type-specific compare, clone or merge
 * routine. The constructor passes the shared action, conflict, validation and path lists to the
 * base class unchanged, together with a new AbstractBindingAPIComparer built from the same
 * provider mergers. Objects of none of the five types get a fixed fallback result from each hook
 * instead of an exception.
 */
using System;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using System.Collections.Generic;
using Vector.CANoe.FunctionBus.Persistency.Helpers;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Merging
{
  /// <summary>
  /// This class is the API three-way-merger
  /// </summary>
  internal class AbstractBindingApiMerger : AbstractBindingApiLibraryMerge, IMerger
  {
    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="providerMergers">DefinitionProvider-to-IMerger-mapping.</param>
    /// <param name="actions">List with changes that will be performed after all conflicts got resolved.</param>
    /// <param name="laterActions">List with changes that will be performed after the <paramref name="actions"/>.</param>
    /// <param name="conflicts">List with conflicts appearing during the merge.</param>
    /// <param name="validationIssues">List with validation issues that got created by the merge.</param>
    /// <param name="objectsFromPath">Multi dictionary mapping paths to objects.</param>
    /// <param name="pathFromObjects">Mapping from objects to paths.</param>
    public AbstractBindingApiMerger(Dictionary<DefinitionProvider, IMerger> providerMergers, 
      List<Action> actions, List<Action> laterActions, List<ConflictInfo> conflicts, List<IValidationIssue> validationIssues, 
      MultiDictionary<string, object> objectsFromPath, Dictionary<object, string> pathFromObjects) : 
      base(actions, laterActions, providerMergers, new AbstractBindingAPIComparer(providerMergers), conflicts, validationIssues, 
        objectsFromPath, pathFromObjects) {}
    
    #region Provider Extension
    
    /// <inheritdoc />
    public bool CompareAdditionalInfoObjects(IFBModelObject first, IFBModelObject second, bool deepCompare)
    {
      // Null handling comes first: two nulls compare equal, and one null against a non-null
      // compares unequal.
      if (first == null)
      {
        return second == null;
      }
      if (second == null)
      {
        return false;
      }

      // Requiring the exact same runtime type means two different classes implementing the same
      // interface never match, and it guarantees that the cast of second below succeeds whenever
      // the cast of first does.
      if (first.GetType() != second.GetType()) 
      {
        return false;
      }

      // The first matching interface wins, so an object implementing several of these interfaces
      // is compared only by the earliest branch.
      if (first is IAbstractBinding)
      {
        // checkCache is always true here, but the comparer reads and fills its cache only when
        // deepCompare is also true, so shallow comparisons are never cached.
        return mAbstractBindingAPIComparer.CompareIAbstractBinding((IAbstractBinding) first, (IAbstractBinding) second, deepCompare, true);
      }

      if (first is IABServerEventOrPduSubscription)
      {
        return mAbstractBindingAPIComparer.CompareIABServerEventOrPduSubscription((IABServerEventOrPduSubscription) first, (IABServerEventOrPduSubscription) second, deepCompare, true);
      }

      if (first is IABClientServerEventSubscription)
      {
        return mAbstractBindingAPIComparer.CompareIABClientServerEventSubscription((IABClientServerEventSubscription) first, (IABClientServerEventSubscription) second, deepCompare, true);
      }

      if (first is IABClientServerPDUSubscription)
      {
        return mAbstractBindingAPIComparer.CompareIABClientServerPDUSubscription((IABClientServerPDUSubscription) first, (IABClientServerPDUSubscription) second, deepCompare, true);
      }

      if (first is IABFepProperties)
      {
        return mAbstractBindingAPIComparer.CompareIABFepProperties((IABFepProperties) first, (IABFepProperties) second, deepCompare, true);
      }

      // An object of an unhandled type compares unequal even against another object of that type,
      // so two non-null objects outside the five types always yield false.
      return false;
    }

    /// <inheritdoc />
    public IFBModelObject CloneAdditionalInfoObject(IFBModelObject additionalInfoObject)
    {
      // A null input clones to null.
      if (additionalInfoObject == null)
      {
        return null;
      }

      if (additionalInfoObject is IAbstractBinding)
      {
        return CloneIAbstractBinding((IAbstractBinding) additionalInfoObject);
      }

      if (additionalInfoObject is IABServerEventOrPduSubscription)
      {
        return CloneIABServerEventOrPduSubscription((IABServerEventOrPduSubscription) additionalInfoObject);
      }

      if (additionalInfoObject is IABClientServerEventSubscription)
      {
        return CloneIABClientServerEventSubscription((IABClientServerEventSubscription) additionalInfoObject);
      }

      if (additionalInfoObject is IABClientServerPDUSubscription)
      {
        return CloneIABClientServerPDUSubscription((IABClientServerPDUSubscription) additionalInfoObject);
      }

      if (additionalInfoObject is IABFepProperties)
      {
        return CloneIABFepProperties((IABFepProperties) additionalInfoObject);
      }

      // Unrecognised types also yield null rather than the input object, so callers cannot tell
      // them apart from a null input.
      return null;
    }
    
    /// <inheritdoc />
    public MergeResult MergeAdditionalInfoObjects(IFBModelObject original, IFBModelObject incoming, IFBModelObject local, out IFBModelObject merged, IFBModelObject parentObject, string path, IConflictHandler conflictHandler)
    {
      // The branch is chosen from original alone; the casts of incoming and local require each to
      // be null or of that same interface.
      if (original is IAbstractBinding)
      {
        // Item1 of the returned tuple is the merge result and Item2 is the merged object.
        var mergeTuple = MergeIAbstractBinding(path, parentObject, (IAbstractBinding) original, (IAbstractBinding) incoming, (IAbstractBinding) local, conflictHandler);
        merged = mergeTuple.Item2;
        return mergeTuple.Item1;
      }
      if (original is IABServerEventOrPduSubscription)
      {
        var mergeTuple = MergeIABServerEventOrPduSubscription(path, parentObject, (IABServerEventOrPduSubscription) original, (IABServerEventOrPduSubscription) incoming, (IABServerEventOrPduSubscription) local, conflictHandler);
        merged = mergeTuple.Item2;
        return mergeTuple.Item1;
      }
      if (original is IABClientServerEventSubscription)
      {
        var mergeTuple = MergeIABClientServerEventSubscription(path, parentObject, (IABClientServerEventSubscription) original, (IABClientServerEventSubscription) incoming, (IABClientServerEventSubscription) local, conflictHandler);
        merged = mergeTuple.Item2;
        return mergeTuple.Item1;
      }
      if (original is IABClientServerPDUSubscription)
      {
        var mergeTuple = MergeIABClientServerPDUSubscription(path, parentObject, (IABClientServerPDUSubscription) original, (IABClientServerPDUSubscription) incoming, (IABClientServerPDUSubscription) local, conflictHandler);
        merged = mergeTuple.Item2;
        return mergeTuple.Item1;
      }
      if (original is IABFepProperties)
      {
        var mergeTuple = MergeIABFepProperties(path, parentObject, (IABFepProperties) original, (IABFepProperties) incoming, (IABFepProperties) local, conflictHandler);
        merged = mergeTuple.Item2;
        return mergeTuple.Item1;
      }
      // Reached for unhandled types and also whenever original is null, since a null never matches
      // an is-check; the local object is kept and ORIGINAL is reported, whatever incoming holds.
      merged = local;
      return MergeResult.ORIGINAL;
    }

    /// <inheritdoc />
    void IMerger.SetTargetPart(ILibraryPart part)
    {
      // The explicit interface member forwards to the SetTargetPart method this class inherits, so
      // both names set the same target part.
      SetTargetPart(part);
    }

    #endregion
  }
}
