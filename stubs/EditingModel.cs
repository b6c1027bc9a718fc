// Stand-in for the host's API (not the host itself): plain classes of the function-bus model, so
// that tests and the example can build a library in memory.
using System.Collections.Generic;
using System.Linq;
using Vector.CANoe.FunctionBus.ApiImpl;

namespace Vector.CANoe.FunctionBus.Editing
{
  public class FunctionBusLibrary : IFunctionBusLibrary
  {
    /// <summary>
    /// The root namespaces.
    /// </summary>
    public List<Namespace> Namespaces { get; } = new List<Namespace>();
  }

  public class LibraryPart : ILibraryPart
  {
    public string Name { get; set; }
  }

  /// <summary>
  /// A path is the dotted names from the root namespace down, e.g. Body.Speed.Tx.
  /// </summary>
  public abstract class FunctionBusObject : IFunctionBusObject
  {
    public string Name { get; set; }
    public string Comment { get; set; }
    public long Id { get; set; } = IdGenerator.GetNextId();
    public abstract string Path { get; }

    protected string PathBelow(IFunctionBusObject parent)
    {
      return parent == null ? Name : parent.Path + "." + Name;
    }
  }

  public class Namespace : FunctionBusObject, INamespace
  {
    public INamespace ParentNamespace { get; set; }
    public ILibraryPart Part { get; set; }
    public List<Namespace> Namespaces { get; } = new List<Namespace>();
    public List<CommunicationObject> CommunicationObjects { get; } = new List<CommunicationObject>();

    public override string Path
    {
      get { return PathBelow(ParentNamespace); }
    }

    /// <summary>
    /// Adds a child namespace or communication object and sets its parent.
    /// </summary>
    public T Add<T>(T child) where T : FunctionBusObject
    {
      if (child is Namespace ns)
      {
        ns.ParentNamespace = this;
        ns.Part = Part;
        Namespaces.Add(ns);
      }
      else if (child is CommunicationObject co)
      {
        co.Namespace = this;
        CommunicationObjects.Add(co);
      }
      return child;
    }
  }

  public abstract class CommunicationObject : FunctionBusObject, ICommunicationObject
  {
    public abstract COType ObjectType { get; }
    public IBindingCollection Bindings { get; } = new BindingCollection();
    public INamespace Namespace { get; set; }
    public List<FunctionalEndPoint> FEPs { get; } = new List<FunctionalEndPoint>();

    public IEnumerable<IFunctionalEndPoint> SourceFEPs
    {
      get { return FEPs.Where(fep => fep.IsSourceFEP); }
    }

    public IEnumerable<IFunctionalEndPoint> TargetFEPs
    {
      get { return FEPs.Where(fep => !fep.IsSourceFEP); }
    }

    public override string Path
    {
      get { return PathBelow(Namespace); }
    }

    public FunctionalEndPoint AddFEP(FunctionalEndPoint fep)
    {
      fep.CommunicationObject = this;
      FEPs.Add(fep);
      return fep;
    }

    public Binding AddBinding(Binding binding)
    {
      binding.CommunicationObject = this;
      binding.Bindings = Bindings;
      Bindings.AddToAllBindings(binding);
      return binding;
    }
  }

  public class Signal : CommunicationObject, ISignal
  {
    public override COType ObjectType
    {
      get { return COType.CO_TYPE_SIGNAL; }
    }

    public IEditableObjectList<IPDU> PDUMappings { get; } = new EditableObjectList<IPDU>();
  }

  public class PDU : CommunicationObject, IPDU
  {
    public override COType ObjectType
    {
      get { return COType.CO_TYPE_PDU; }
    }
  }

  public class FunctionalEndPoint : FunctionBusObject, IFunctionalEndPoint
  {
    public FEPState State { get; set; }
    public bool IsSourceFEP { get; set; }
    public ICommunicationObject CommunicationObject { get; set; }

    public override string Path
    {
      get { return PathBelow(CommunicationObject); }
    }
  }

  public class Binding : IBinding
  {
    public IFunctionalEndPoint SourceFEP { get; set; }
    public IFunctionalEndPoint TargetFEP { get; set; }
    public bool IsActive { get; set; }
    public BindingType Type { get; set; }
    public DefinitionProvider Provider { get; set; }
    public IProviderSpecificInfo AdditionalInfo { get; set; }
    public IBindingCollection Bindings { get; set; }
    public ICommunicationObject CommunicationObject { get; set; }
    public bool IsCallReturnBinding { get; set; }
    public ILibraryPart Part { get; set; }
  }

  public class BindingCollection : IBindingCollection
  {
    public IEditableObjectList<IBinding> AllBindings { get; } = new EditableObjectList<IBinding>();

    public void AddToAllBindings(IBinding binding)
    {
      AllBindings.AddElement(binding);
    }
  }
}
