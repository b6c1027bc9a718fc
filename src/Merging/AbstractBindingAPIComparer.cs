using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Merging;
using Vector.CANoe.FunctionBus.Persistency;
using System.Collections.Generic;
using System.Linq;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Merging
{
  /// <summary>
  /// Compares the API of two AbstractBindingApi objects
  /// </summary>
  public class AbstractBindingAPIComparer : GeneralApiComparer
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="providerMergers"></param>
    public AbstractBindingAPIComparer(Dictionary<DefinitionProvider, IMerger> providerMergers) : base(providerMergers) { }
    /// <summary>
    /// Compares the API of two IAbstractBinding objects 
    /// including all contained objects
    /// </summary>
    /// <param name="first">First AbstractBindingApi object</param>
    /// <param name="second">Second AbstractBindingApi object</param>
    /// <param name="deepCompare"> if true we compare all attributes and all references 
    /// this changes meaning completely from e.g. equals or identity as we 
    /// want to compare entire tree structures.
    /// If false we only compare the references, e.g. direct sub parts. If so set to false checkCache
    /// to false as well.
    /// </param>
    /// <param name="checkCache">True if the comparision should make use of a cache.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareIAbstractBinding(IAbstractBinding first, IAbstractBinding second, bool deepCompare, bool checkCache)
    {
      // Two nulls count as equal; a single null never matches a non-null object.
      if (first == null)
      {
        return second == null;
      }
      if (second == null)
      {
        return false;
      }

      // Only deep results are cached, because a shallow result ignores sub parts and would give a
      // wrong answer to a later deep lookup for the same pair.
      if (deepCompare && checkCache && TryGetCachedValue(first, second, out bool compareResult))
      {
        return compareResult;
      }
      // The cache is written only after the full comparison finishes, so a recursive call for the
      // same pair during it misses the cache and compares again.
      bool result = DoCompareIAbstractBinding(first, second, deepCompare);
      if (deepCompare && checkCache)
      {
        AddCacheValue(first, second, result);
      }
      return result;
    }
    
    private bool DoCompareIAbstractBinding(IAbstractBinding first, IAbstractBinding second, bool deepCompare)
    {
      // The provider specific info is always compared without the cache, even when the caller
      // asked for it.
      if (!CompareIProviderSpecificInfo(first, second, deepCompare, false))
      {
        return false;
      }
      if (first.Name != second.Name)
      {
        return false;
      }
      // Delay is compared at both depths, like Name.
      if (first.Delay != second.Delay)
      {
        return false;
      }
      // UsePDUMapping is compared at both depths, like Name.
      if (first.UsePDUMapping != second.UsePDUMapping)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Compares the API of two IAbstractBinding objects 
    /// </summary>
    /// <param name="first">First IAbstractBinding object</param>
    /// <param name="second">Second IAbstractBinding object</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIAbstractBinding(IAbstractBinding first, IAbstractBinding second)
    {
      // This entry point always compares deep and uses the cache.
      return CompareBaseIAbstractBinding2(first, second, true);
    }

    /// <summary>
    /// Compares the basic structure relevant API of two IAbstractBinding objects 
    /// </summary>
    /// <param name="first">First IAbstractBinding object</param>
    /// <param name="second">Second IAbstractBinding object</param>
    /// <param name="deepCompare">Indicate if the entire tree of the IAbstractBinding should be compared.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIAbstractBinding2(IAbstractBinding first, IAbstractBinding second, bool deepCompare)
    {
      // Even with deepCompare false this asks for the cache, but the cache is only read and
      // written when deepCompare is true, so a shallow call bypasses it.
      return CompareIAbstractBinding(first, second, deepCompare, true);
    }
    
    /// <summary>
    /// Compares the API of two IABServerEventOrPduSubscription objects 
    /// including all contained objects
    /// </summary>
    /// <param name="first">First AbstractBindingApi object</param>
    /// <param name="second">Second AbstractBindingApi object</param>
    /// <param name="deepCompare"> if true we compare all attributes and all references 
    /// this changes meaning completely from e.g. equals or identity as we 
    /// want to compare entire tree structures.
    /// If false we only compare the references, e.g. direct sub parts. If so set to false checkCache
    /// to false as well.
    /// </param>
    /// <param name="checkCache">True if the comparision should make use of a cache.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareIABServerEventOrPduSubscription(IABServerEventOrPduSubscription first, IABServerEventOrPduSubscription second, bool deepCompare, bool checkCache)
    {
      if (first == null)
      {
        return second == null;
      }
      if (second == null)
      {
        return false;
      }

      // Only deep results are cached; a shallow result ignores the referenced clients and would be
      // wrong for a later deep lookup.
      if (deepCompare && checkCache && TryGetCachedValue(first, second, out bool compareResult))
      {
        return compareResult;
      }
      bool result = DoCompareIABServerEventOrPduSubscription(first, second, deepCompare);
      if (deepCompare && checkCache)
      {
        AddCacheValue(first, second, result);
      }
      return result;
    }
    
    private bool DoCompareIABServerEventOrPduSubscription(IABServerEventOrPduSubscription first, IABServerEventOrPduSubscription second, bool deepCompare)
    {
      if (!CompareIProviderSpecificInfo(first, second, deepCompare, false))
      {
        return false;
      }
      if (first.IsActive != second.IsActive)
      {
        return false;
      }
      // The paths are compared first at every depth, so a shallow comparison still fails when the
      // subscribed clients differ in identity.
      if (!ComparePathLists(first.StaticallySubscribedClients, second.StaticallySubscribedClients))
      {
        return false;
      }
      // A deep comparison also compares each referenced endpoint's content, not only its path.
      if (deepCompare && !CompareLists(first.StaticallySubscribedClients, second.StaticallySubscribedClients, CompareBaseIFunctionalEndPoint2))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Compares the API of two IABServerEventOrPduSubscription objects 
    /// </summary>
    /// <param name="first">First IABServerEventOrPduSubscription object</param>
    /// <param name="second">Second IABServerEventOrPduSubscription object</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABServerEventOrPduSubscription(IABServerEventOrPduSubscription first, IABServerEventOrPduSubscription second)
    {
      return CompareBaseIABServerEventOrPduSubscription2(first, second, true);
    }

    /// <summary>
    /// Compares the basic structure relevant API of two IABServerEventOrPduSubscription objects 
    /// </summary>
    /// <param name="first">First IABServerEventOrPduSubscription object</param>
    /// <param name="second">Second IABServerEventOrPduSubscription object</param>
    /// <param name="deepCompare">Indicate if the entire tree of the IABServerEventOrPduSubscription should be compared.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABServerEventOrPduSubscription2(IABServerEventOrPduSubscription first, IABServerEventOrPduSubscription second, bool deepCompare)
    {
      return CompareIABServerEventOrPduSubscription(first, second, deepCompare, true);
    }
    
    /// <summary>
    /// Compares the API of two IABClientServerEventSubscription objects 
    /// including all contained objects
    /// </summary>
    /// <param name="first">First AbstractBindingApi object</param>
    /// <param name="second">Second AbstractBindingApi object</param>
    /// <param name="deepCompare"> if true we compare all attributes and all references 
    /// this changes meaning completely from e.g. equals or identity as we 
    /// want to compare entire tree structures.
    /// If false we only compare the references, e.g. direct sub parts. If so set to false checkCache
    /// to false as well.
    /// </param>
    /// <param name="checkCache">True if the comparision should make use of a cache.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareIABClientServerEventSubscription(IABClientServerEventSubscription first, IABClientServerEventSubscription second, bool deepCompare, bool checkCache)
    {
      if (first == null)
      {
        return second == null;
      }
      if (second == null)
      {
        return false;
      }

      // Only deep results are cached; a shallow result ignores the referenced events and would be
      // wrong for a later deep lookup.
      if (deepCompare && checkCache && TryGetCachedValue(first, second, out bool compareResult))
      {
        return compareResult;
      }
      bool result = DoCompareIABClientServerEventSubscription(first, second, deepCompare);
      if (deepCompare && checkCache)
      {
        AddCacheValue(first, second, result);
      }
      return result;
    }
    
    private bool DoCompareIABClientServerEventSubscription(IABClientServerEventSubscription first, IABClientServerEventSubscription second, bool deepCompare)
    {
      if (!CompareIProviderSpecificInfo(first, second, deepCompare, false))
      {
        return false;
      }
      if (first.IsActive != second.IsActive)
      {
        return false;
      }
      // The event paths are compared first at every depth, so a shallow comparison still fails
      // when different events are referenced.
      if (!ComparePathLists(first.SubscribedEvents, second.SubscribedEvents))
      {
        return false;
      }
      // A deep comparison also compares each referenced signal's content, not only its path.
      if (deepCompare && !CompareLists(first.SubscribedEvents, second.SubscribedEvents, CompareBaseISignal2))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Compares the API of two IABClientServerEventSubscription objects 
    /// </summary>
    /// <param name="first">First IABClientServerEventSubscription object</param>
    /// <param name="second">Second IABClientServerEventSubscription object</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABClientServerEventSubscription(IABClientServerEventSubscription first, IABClientServerEventSubscription second)
    {
      return CompareBaseIABClientServerEventSubscription2(first, second, true);
    }

    /// <summary>
    /// Compares the basic structure relevant API of two IABClientServerEventSubscription objects 
    /// </summary>
    /// <param name="first">First IABClientServerEventSubscription object</param>
    /// <param name="second">Second IABClientServerEventSubscription object</param>
    /// <param name="deepCompare">Indicate if the entire tree of the IABClientServerEventSubscription should be compared.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABClientServerEventSubscription2(IABClientServerEventSubscription first, IABClientServerEventSubscription second, bool deepCompare)
    {
      return CompareIABClientServerEventSubscription(first, second, deepCompare, true);
    }
    
    /// <summary>
    /// Compares the API of two IABClientServerPDUSubscription objects 
    /// including all contained objects
    /// </summary>
    /// <param name="first">First AbstractBindingApi object</param>
    /// <param name="second">Second AbstractBindingApi object</param>
    /// <param name="deepCompare"> if true we compare all attributes and all references 
    /// this changes meaning completely from e.g. equals or identity as we 
    /// want to compare entire tree structures.
    /// If false we only compare the references, e.g. direct sub parts. If so set to false checkCache
    /// to false as well.
    /// </param>
    /// <param name="checkCache">True if the comparision should make use of a cache.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareIABClientServerPDUSubscription(IABClientServerPDUSubscription first, IABClientServerPDUSubscription second, bool deepCompare, bool checkCache)
    {
      if (first == null)
      {
        return second == null;
      }
      if (second == null)
      {
        return false;
      }

      // Only deep results are cached; a shallow result ignores the referenced data units and would
      // be wrong for a later deep lookup.
      if (deepCompare && checkCache && TryGetCachedValue(first, second, out bool compareResult))
      {
        return compareResult;
      }
      bool result = DoCompareIABClientServerPDUSubscription(first, second, deepCompare);
      if (deepCompare && checkCache)
      {
        AddCacheValue(first, second, result);
      }
      return result;
    }
    
    private bool DoCompareIABClientServerPDUSubscription(IABClientServerPDUSubscription first, IABClientServerPDUSubscription second, bool deepCompare)
    {
      if (!CompareIProviderSpecificInfo(first, second, deepCompare, false))
      {
        return false;
      }
      if (first.IsActive != second.IsActive)
      {
        return false;
      }
      // The data unit paths are compared first at every depth, so a shallow comparison still fails
      // when different data units are referenced.
      if (!ComparePathLists(first.SubscribedPDUs, second.SubscribedPDUs))
      {
        return false;
      }
      // A deep comparison also compares each referenced data unit's content, not only its path.
      if (deepCompare && !CompareLists(first.SubscribedPDUs, second.SubscribedPDUs, CompareBaseIPDU2))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Compares the API of two IABClientServerPDUSubscription objects 
    /// </summary>
    /// <param name="first">First IABClientServerPDUSubscription object</param>
    /// <param name="second">Second IABClientServerPDUSubscription object</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABClientServerPDUSubscription(IABClientServerPDUSubscription first, IABClientServerPDUSubscription second)
    {
      return CompareBaseIABClientServerPDUSubscription2(first, second, true);
    }

    /// <summary>
    /// Compares the basic structure relevant API of two IABClientServerPDUSubscription objects 
    /// </summary>
    /// <param name="first">First IABClientServerPDUSubscription object</param>
    /// <param name="second">Second IABClientServerPDUSubscription object</param>
    /// <param name="deepCompare">Indicate if the entire tree of the IABClientServerPDUSubscription should be compared.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABClientServerPDUSubscription2(IABClientServerPDUSubscription first, IABClientServerPDUSubscription second, bool deepCompare)
    {
      return CompareIABClientServerPDUSubscription(first, second, deepCompare, true);
    }
    
    /// <summary>
    /// Compares the API of two IABFepProperties objects 
    /// including all contained objects
    /// </summary>
    /// <param name="first">First AbstractBindingApi object</param>
    /// <param name="second">Second AbstractBindingApi object</param>
    /// <param name="deepCompare"> if true we compare all attributes and all references 
    /// this changes meaning completely from e.g. equals or identity as we 
    /// want to compare entire tree structures.
    /// If false we only compare the references, e.g. direct sub parts. If so set to false checkCache
    /// to false as well.
    /// </param>
    /// <param name="checkCache">True if the comparision should make use of a cache.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareIABFepProperties(IABFepProperties first, IABFepProperties second, bool deepCompare, bool checkCache)
    {
      if (first == null)
      {
        return second == null;
      }
      if (second == null)
      {
        return false;
      }

      // Only deep results are cached, so a shallow call never stores a result that a later deep
      // call would read.
      if (deepCompare && checkCache && TryGetCachedValue(first, second, out bool compareResult))
      {
        return compareResult;
      }
      bool result = DoCompareIABFepProperties(first, second, deepCompare);
      if (deepCompare && checkCache)
      {
        AddCacheValue(first, second, result);
      }
      return result;
    }
    
    private bool DoCompareIABFepProperties(IABFepProperties first, IABFepProperties second, bool deepCompare)
    {
      if (!CompareIProviderSpecificInfo(first, second, deepCompare, false))
      {
        return false;
      }
      // NoAddress is the only own field compared, so deepCompare changes only the provider
      // specific part of the result.
      if (first.NoAddress != second.NoAddress)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Compares the API of two IABFepProperties objects 
    /// </summary>
    /// <param name="first">First IABFepProperties object</param>
    /// <param name="second">Second IABFepProperties object</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABFepProperties(IABFepProperties first, IABFepProperties second)
    {
      return CompareBaseIABFepProperties2(first, second, true);
    }

    /// <summary>
    /// Compares the basic structure relevant API of two IABFepProperties objects 
    /// </summary>
    /// <param name="first">First IABFepProperties object</param>
    /// <param name="second">Second IABFepProperties object</param>
    /// <param name="deepCompare">Indicate if the entire tree of the IABFepProperties should be compared.</param>
    /// <returns>True if the API objects are a deep match in the sense of deepEquals</returns>
    public bool CompareBaseIABFepProperties2(IABFepProperties first, IABFepProperties second, bool deepCompare)
    {
      return CompareIABFepProperties(first, second, deepCompare, true);
    }
    
  }
}
