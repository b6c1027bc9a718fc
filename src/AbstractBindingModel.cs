using Vector.CANoe.FunctionBus.Editing;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi
{
  /// <summary>
  /// Abstract-binding settings of a binding: the binding is simulated with the given delay.
  /// </summary>
  public interface IAbstractBinding : IProviderSpecificInfo
  {
    string Name { get; set; }
    ulong Delay { get; set; }
    bool UsePDUMapping { get; set; }
    /// <summary>
    /// The binding that holds these settings as its additional info.
    /// </summary>
    IBinding Binding { get; set; }
  }

  /// <summary>
  /// The clients that are statically subscribed to a server's events or PDUs.
  /// </summary>
  public interface IABServerEventOrPduSubscription : IProviderSpecificInfo
  {
    bool IsActive { get; set; }
    IEditableObjectList<IFunctionalEndPoint> StaticallySubscribedClients { get; }
  }

  /// <summary>
  /// The events that a client subscribes to.
  /// </summary>
  public interface IABClientServerEventSubscription : IProviderSpecificInfo
  {
    bool IsActive { get; set; }
    IEditableObjectList<ISignal> SubscribedEvents { get; }
  }

  /// <summary>
  /// The PDUs that a client subscribes to.
  /// </summary>
  public interface IABClientServerPDUSubscription : IProviderSpecificInfo
  {
    bool IsActive { get; set; }
    IEditableObjectList<IPDU> SubscribedPDUs { get; }
  }

  /// <summary>
  /// Abstract-binding settings of a functional end point.
  /// </summary>
  public interface IABFepProperties : IProviderSpecificInfo
  {
    bool NoAddress { get; set; }
  }

  /// <summary>
  /// What every object of the abstract-binding model holds as provider-specific info.
  /// </summary>
  internal abstract class ProviderSpecificInfo : IProviderSpecificInfo
  {
    public DefinitionProvider ProviderType { get; set; }
    public DefinitionProvider Creator { get; set; }
    public ILibraryPart Part { get; set; }
  }

  internal class AbstractBinding : ProviderSpecificInfo, IAbstractBinding
  {
    public string Name { get; set; }
    public ulong Delay { get; set; }
    public bool UsePDUMapping { get; set; }
    public IBinding Binding { get; set; }
  }

  internal class ABServerEventOrPduSubscription : ProviderSpecificInfo, IABServerEventOrPduSubscription
  {
    public bool IsActive { get; set; }
    public IEditableObjectList<IFunctionalEndPoint> StaticallySubscribedClients { get; } = AbstractBindingAPIModelFactory.CreateFunctionalEndPointList();
  }

  internal class ABClientServerEventSubscription : ProviderSpecificInfo, IABClientServerEventSubscription
  {
    public bool IsActive { get; set; }
    public IEditableObjectList<ISignal> SubscribedEvents { get; } = AbstractBindingAPIModelFactory.CreateSignalList();
  }

  internal class ABClientServerPDUSubscription : ProviderSpecificInfo, IABClientServerPDUSubscription
  {
    public bool IsActive { get; set; }
    public IEditableObjectList<IPDU> SubscribedPDUs { get; } = AbstractBindingAPIModelFactory.CreatePDUList();
  }

  internal class ABFepProperties : ProviderSpecificInfo, IABFepProperties
  {
    public bool NoAddress { get; set; }
  }
}
