// Stand-in for the host's API (not the host itself): the base classes of a provider's comparer and
// three-way merger, with the general comparisons and merges they build on.
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;

namespace Vector.CANoe.FunctionBus.Merging
{
  /// <summary>
  /// Keeps the results of compared pairs, so that a pair is compared once.
  /// </summary>
  public abstract class ComparerBase
  {
    private readonly Dictionary<(object, object), bool> mCache = new Dictionary<(object, object), bool>();

    protected bool TryGetCachedValue(object first, object second, out bool result)
    {
      return mCache.TryGetValue((first, second), out result);
    }

    protected void AddCacheValue(object first, object second, bool result)
    {
      mCache[(first, second)] = result;
    }
  }

  /// <summary>
  /// Compares the host's own objects and what all providers' objects share.
  /// </summary>
  public class GeneralApiComparer : ComparerBase
  {
    public GeneralApiComparer(Dictionary<DefinitionProvider, IMerger> providerMergers)
    {
    }

    public bool CompareIProviderSpecificInfo(IProviderSpecificInfo first, IProviderSpecificInfo second, bool deepCompare, bool checkCache)
    {
      return first.ProviderType == second.ProviderType && first.Creator == second.Creator;
    }

    /// <summary>
    /// True when both lists reference the same paths in the same order.
    /// </summary>
    public bool ComparePathLists<T>(IEditableObjectList<T> first, IEditableObjectList<T> second) where T : IFunctionBusObject
    {
      return first.Select(element => element.Path).SequenceEqual(second.Select(element => element.Path));
    }

    /// <summary>
    /// True when both lists are as long and each pair matches by the given comparison, deep.
    /// </summary>
    public bool CompareLists<T>(IEditableObjectList<T> first, IEditableObjectList<T> second, Func<T, T, bool, bool> compare)
    {
      return first.Size == second.Size && first.Zip(second, (a, b) => compare(a, b, true)).All(match => match);
    }

    public bool CompareBaseIFunctionalEndPoint2(IFunctionalEndPoint first, IFunctionalEndPoint second, bool deepCompare)
    {
      return CompareFunctionBusObjects(first, second)
        && first.State == second.State && first.IsSourceFEP == second.IsSourceFEP;
    }

    public bool CompareBaseISignal2(ISignal first, ISignal second, bool deepCompare)
    {
      return CompareFunctionBusObjects(first, second) && ComparePathLists(first.PDUMappings, second.PDUMappings);
    }

    public bool CompareBaseIPDU2(IPDU first, IPDU second, bool deepCompare)
    {
      return CompareFunctionBusObjects(first, second);
    }

    private static bool CompareFunctionBusObjects(IFunctionBusObject first, IFunctionBusObject second)
    {
      if (first == null || second == null)
      {
        return first == second;
      }
      return first.Name == second.Name && first.Comment == second.Comment && first.Path == second.Path;
    }
  }

  /// <summary>
  /// Three-way merge of what all providers' objects share. Merged references are kept as paths and
  /// resolved by actions that the host runs after the merge.
  /// </summary>
  public class BaseApiLibraryMerge
  {
    protected List<Action> mActions;
    protected MultiDictionary<string, object> mObjectsFromPath;
    protected List<IValidationIssue> mValidationIssues;
    protected ComparerBase mBaseComparer;
    private readonly List<ConflictInfo> mConflicts;
    private ILibraryPart mTargetPart;

    public BaseApiLibraryMerge(List<Action> actions, List<Action> laterActions, Dictionary<DefinitionProvider, IMerger> providers,
      ComparerBase comparer, List<ConflictInfo> conflicts, List<IValidationIssue> validationIssues,
      MultiDictionary<string, object> objectsFromPath, Dictionary<object, string> pathFromObjects)
    {
      mActions = actions;
      mBaseComparer = comparer;
      mConflicts = conflicts;
      mValidationIssues = validationIssues;
      mObjectsFromPath = objectsFromPath;
    }

    /// <summary>
    /// The part that merged and cloned objects belong to.
    /// </summary>
    public void SetTargetPart(ILibraryPart part)
    {
      mTargetPart = part;
    }

    /// <summary>
    /// The stronger of the two results wins.
    /// </summary>
    protected static void UpdateOverallResult(ref MergeResult overall, MergeResult partial)
    {
      if (partial > overall)
      {
        overall = partial;
      }
    }

    /// <summary>
    /// Takes the value where incoming and local agree, else the side that changed from original;
    /// where both changed it differently, the conflict is recorded and the handler decides.
    /// </summary>
    protected MergeResult MergeSimpleProperty<T>(T original, T incoming, T local, ref T merged, IFBModelObject mergedObject,
      string path, IConflictHandler conflictHandler)
    {
      if (EqualityComparer<T>.Default.Equals(incoming, local) || EqualityComparer<T>.Default.Equals(incoming, original))
      {
        merged = local;
        return MergeResult.NoChanges;
      }
      if (EqualityComparer<T>.Default.Equals(local, original))
      {
        merged = incoming;
        return MergeResult.Changes;
      }
      var conflict = new ConflictInfo { Path = path, Original = original, Incoming = incoming, Local = local };
      mConflicts.Add(conflict);
      merged = (T)conflictHandler.Resolve(conflict);
      return MergeResult.Conflict;
    }

    /// <summary>
    /// Local's paths, less those that incoming removed from original, plus those that incoming
    /// added. The list factory and the element merge are the hooks for merging the referenced
    /// objects themselves, which stay the host's: this merge goes by path alone.
    /// </summary>
    protected MergeResult MergePathLists<T>(IEditableObjectList<T> original, IEditableObjectList<T> incoming,
      IEditableObjectList<T> local, List<string> mergedPaths, IFBModelObject mergedObject, IConflictHandler conflictHandler,
      Func<IEditableObjectList<T>> createList, Func<string, IFBModelObject, T, T, T, IConflictHandler, Tuple<MergeResult, T>> mergeElement)
      where T : IFunctionBusObject
    {
      var originalPaths = original.Select(element => element.Path).ToList();
      var incomingPaths = incoming.Select(element => element.Path).ToList();
      var localPaths = local.Select(element => element.Path).ToList();
      mergedPaths.AddRange(localPaths.Where(path => incomingPaths.Contains(path) || !originalPaths.Contains(path)));
      mergedPaths.AddRange(incomingPaths.Where(path => !originalPaths.Contains(path) && !localPaths.Contains(path)));
      return mergedPaths.SequenceEqual(localPaths) ? MergeResult.NoChanges : MergeResult.Changes;
    }

    protected MergeResult MergePropertiesForIProviderSpecificInfo(string path, IFBModelObject parent, IProviderSpecificInfo original,
      IProviderSpecificInfo incoming, IProviderSpecificInfo local, IProviderSpecificInfo merged, IConflictHandler conflictHandler)
    {
      MergeResult retval = MergeResult.NoChanges;
      var providerType = merged.ProviderType;
      UpdateOverallResult(ref retval, MergeSimpleProperty(original.ProviderType, incoming.ProviderType, local.ProviderType,
        ref providerType, merged, path + ".ProviderType", conflictHandler));
      merged.ProviderType = providerType;
      var creator = merged.Creator;
      UpdateOverallResult(ref retval, MergeSimpleProperty(original.Creator, incoming.Creator, local.Creator,
        ref creator, merged, path + ".Creator", conflictHandler));
      merged.Creator = creator;
      merged.Part = mTargetPart ?? local.Part;
      return retval;
    }

    protected void CopyPropertiesForIProviderSpecificInfo(IProviderSpecificInfo source, IProviderSpecificInfo dest)
    {
      dest.ProviderType = source.ProviderType;
      dest.Creator = source.Creator;
      dest.Part = mTargetPart ?? source.Part;
    }

    /// <summary>
    /// An end point is the host's own object: the merge keeps local's.
    /// </summary>
    protected Tuple<MergeResult, IFunctionalEndPoint> MergeIFunctionalEndPoint(string path, IFBModelObject parent,
      IFunctionalEndPoint original, IFunctionalEndPoint incoming, IFunctionalEndPoint local, IConflictHandler conflictHandler)
    {
      return Tuple.Create(MergeResult.NoChanges, local);
    }

    /// <summary>
    /// A signal is the host's own object: the merge keeps local's.
    /// </summary>
    protected Tuple<MergeResult, ISignal> MergeISignal(string path, IFBModelObject parent,
      ISignal original, ISignal incoming, ISignal local, IConflictHandler conflictHandler)
    {
      return Tuple.Create(MergeResult.NoChanges, local);
    }

    /// <summary>
    /// A PDU is the host's own object: the merge keeps local's.
    /// </summary>
    protected Tuple<MergeResult, IPDU> MergeIPDU(string path, IFBModelObject parent,
      IPDU original, IPDU incoming, IPDU local, IConflictHandler conflictHandler)
    {
      return Tuple.Create(MergeResult.NoChanges, local);
    }
  }
}
