// Stand-in for the host's API (not the host itself): the editing interfaces of the function-bus
// model, only with the members that the plug-in, its tests and the example use.
using System.Collections.Generic;

namespace Vector.CANoe.FunctionBus.Editing
{
  /// <summary>
  /// Any object of the function-bus model.
  /// </summary>
  public interface IFBModelObject
  {
  }

  /// <summary>
  /// A named object of the library that can be found by its dotted path.
  /// </summary>
  public interface IFunctionBusObject : IFBModelObject
  {
    string Name { get; set; }
    string Comment { get; set; }
    long Id { get; set; }
    string Path { get; }
  }

  public interface IFunctionBusLibrary
  {
  }

  public interface ILibraryPart
  {
  }

  public interface INamespace : IFunctionBusObject
  {
    INamespace ParentNamespace { get; }
    ILibraryPart Part { get; }
  }

  public enum COType
  {
    CO_TYPE_SIGNAL,
    CO_TYPE_PDU
  }

  public enum FEPState
  {
    FEP_STATE_REAL,
    FEP_STATE_SIMULATED
  }

  public enum BindingType
  {
    BT_CLIENT_SERVER,
    BT_SENDER_RECEIVER
  }

  /// <summary>
  /// Who defined an object: the user, or one of the providers.
  /// </summary>
  public enum DefinitionProvider
  {
    DefProvUser,
    DefProvAbstractBindingApi,
    AbstractBinding
  }

  /// <summary>
  /// Data that a provider attaches to the library.
  /// </summary>
  public interface IProviderSpecificInfo : IFBModelObject
  {
    DefinitionProvider ProviderType { get; set; }
    DefinitionProvider Creator { get; set; }
    ILibraryPart Part { get; set; }
  }

  /// <summary>
  /// An ordered list of model objects; the list is itself a model object.
  /// </summary>
  public interface IEditableObjectList<T> : IFBModelObject, IEnumerable<T>
  {
    uint Size { get; }
    T GetElement(uint index);
    void AddElement(T element);
    void RemoveElement(T element);
    void Clear();
  }

  public interface ICommunicationObject : IFunctionBusObject
  {
    COType ObjectType { get; }
    IBindingCollection Bindings { get; }
    IEnumerable<IFunctionalEndPoint> SourceFEPs { get; }
    IEnumerable<IFunctionalEndPoint> TargetFEPs { get; }
    INamespace Namespace { get; }
  }

  public interface ISignal : ICommunicationObject
  {
    IEditableObjectList<IPDU> PDUMappings { get; }
  }

  public interface IPDU : ICommunicationObject
  {
  }

  public interface IFunctionalEndPoint : IFunctionBusObject
  {
    FEPState State { get; set; }
    bool IsSourceFEP { get; }
    ICommunicationObject CommunicationObject { get; }
  }

  /// <summary>
  /// Connects a source and a target end point of a communication object; no end point stands for
  /// all of them.
  /// </summary>
  public interface IBinding : IFBModelObject
  {
    IFunctionalEndPoint SourceFEP { get; set; }
    IFunctionalEndPoint TargetFEP { get; set; }
    bool IsActive { get; set; }
    BindingType Type { get; set; }
    DefinitionProvider Provider { get; set; }
    IProviderSpecificInfo AdditionalInfo { get; set; }
    IBindingCollection Bindings { get; set; }
    ICommunicationObject CommunicationObject { get; set; }
    bool IsCallReturnBinding { get; set; }
    ILibraryPart Part { get; set; }
  }

  /// <summary>
  /// The bindings of one communication object.
  /// </summary>
  public interface IBindingCollection
  {
    IEditableObjectList<IBinding> AllBindings { get; }
    void AddToAllBindings(IBinding binding);
  }

  public static class GeneralApiModelFactory
  {
    public static IBinding CreateBinding()
    {
      return new Binding();
    }
  }
}
