/*
 * Hands out the internal abstract-binding classes behind their public interfaces, so code outside
 * the assembly can create model objects and the editable lists they expose. Each call returns a
 * new object, and each list call an empty list. The model classes initialize their list properties
 * through these same list methods.
 */
using Vector.CANoe.FunctionBus.ApiImpl;
using Vector.CANoe.FunctionBus.Editing;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi
{
  /// <summary>
  /// Creates the objects of the abstract-binding model and the lists they reference.
  /// </summary>
  public static class AbstractBindingAPIModelFactory
  {
    public static IAbstractBinding CreateAbstractBinding()
    {
      return new AbstractBinding();
    }

    public static IABServerEventOrPduSubscription CreateABServerEventOrPduSubscription()
    {
      return new ABServerEventOrPduSubscription();
    }

    public static IABClientServerEventSubscription CreateABClientServerEventSubscription()
    {
      return new ABClientServerEventSubscription();
    }

    public static IABClientServerPDUSubscription CreateABClientServerPDUSubscription()
    {
      return new ABClientServerPDUSubscription();
    }

    public static IABFepProperties CreateABFepProperties()
    {
      return new ABFepProperties();
    }

    public static IEditableObjectList<IFunctionalEndPoint> CreateFunctionalEndPointList()
    {
      return new EditableObjectList<IFunctionalEndPoint>();
    }

    public static IEditableObjectList<ISignal> CreateSignalList()
    {
      return new EditableObjectList<ISignal>();
    }

    public static IEditableObjectList<IPDU> CreatePDUList()
    {
      return new EditableObjectList<IPDU>();
    }
  }
}
