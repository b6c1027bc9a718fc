/*
 * Reads a function-bus library from XML into an in-memory model, lets a persistency provider parse
 * and write every element the host does not handle itself, and writes the model back. The
 * constructor walks the file once. It builds namespaces, communication objects, end points and
 * bindings, and registers each named object by its path. It passes every other element to
 * LoadInfo, which stores the provider's object with its owner and appends a slot in walk order.
 * References that may point further down the file wait in Actions until RunActions. Get and Set
 * reach provider objects through slots, Remove prunes objects and their slots, and Write emits the
 * tree in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;

namespace AbstractBindingApi.Example
{
  /// <summary>
  /// A library file as the host holds it: its own objects registered by path, and the objects of
  /// the provider, loaded and stored by the provider in the places where the file has them.
  /// </summary>
  internal class LibraryFile
  {
    public readonly FunctionBusLibrary Library = new FunctionBusLibrary();
    public readonly LibraryPart Part;
    /// <summary>
    /// Path to objects, filled by Register for namespaces, communication objects and end points and
    /// shared with the provider; Resolve looks references up here. Bindings are never registered.
    /// </summary>
    public readonly MultiDictionary<string, object> Paths = new MultiDictionary<string, object>();
    public readonly List<Action> Actions = new List<Action>();
    public readonly List<IValidationIssue> Issues = new List<IValidationIssue>();
    /// <summary>
    /// Where each of the provider's objects stands, in file order: a binding holds its own as
    /// AdditionalInfo, any other owner in Infos.
    /// </summary>
    public readonly List<(object Owner, int Index)> Slots = new List<(object Owner, int Index)>();
    /// <summary>
    /// Provider objects of every owner except bindings, keyed by owner reference, each list in walk
    /// order; a slot's Index points into its owner's list.
    /// </summary>
    private readonly Dictionary<object, List<IProviderSpecificInfo>> infos = new Dictionary<object, List<IProviderSpecificInfo>>();
    private readonly Dictionary<object, string> pathFromObject = new Dictionary<object, string>();
    private readonly IAdditionalPersistencyProvider provider;

    public LibraryFile(string fileName, IAdditionalPersistencyProvider provider)
    {
      this.provider = provider;
      Part = new LibraryPart { Name = fileName };
      // The provider receives the same Actions and Paths the walk fills, so steps it queues also
      // run in RunActions after the whole file is read; the second action list is not kept here.
      provider.InitializeForLoad(Part, Actions, new List<Action>(), Paths, pathFromObject);
      foreach (XElement element in XDocument.Load(fileName).Root.Elements())
      {
        if (element.Name == "Namespace")
        {
          Library.Namespaces.Add(LoadNamespace(element, new Namespace { Part = Part }));
        }
        else
        {
          LoadInfo(Library, element);
        }
      }
      // Runs only after the whole file is read, so a PDU mapping can name a PDU declared later.
      RunActions();
      // The issues that the load actions raised stay with the provider until a call hands them out.
      provider.LoadAdditionalInfoFromFile(out _, new XElement("None"), out List<IValidationIssue> held);
      Issues.AddRange(held);
    }

    public IEnumerable<CommunicationObject> CommunicationObjects
    {
      // Pre-order walk: a root namespace, then all its descendants, then the next root.
      get { return Library.Namespaces.SelectMany(AllNamespaces).SelectMany(ns => ns.CommunicationObjects); }
    }

    public IProviderSpecificInfo Get((object Owner, int Index) slot)
    {
      // A binding holds one AdditionalInfo, so its slot index is ignored; any other owner without
      // a list in infos makes the indexer throw KeyNotFoundException.
      return slot.Owner is IBinding binding ? binding.AdditionalInfo : infos[slot.Owner][slot.Index];
    }

    public void Set((object Owner, int Index) slot, IProviderSpecificInfo info)
    {
      if (slot.Owner is IBinding binding)
      {
        binding.AdditionalInfo = info;
      }
      else
      {
        infos[slot.Owner][slot.Index] = info;
      }
    }

    /// <summary>
    /// Label for messages and merge conflicts: a binding of Body.Speed from end point Tx with no
    /// target gives Body.Speed[Tx-&gt;], and an owner that is neither a binding nor a named object,
    /// such as the library, gives Library.
    /// </summary>
    public static string PathOf(object owner)
    {
      if (owner is IBinding binding)
      {
        return $"{binding.CommunicationObject.Path}[{binding.SourceFEP?.Name}->{binding.TargetFEP?.Name}]";
      }
      return owner is IFunctionBusObject fbObject ? fbObject.Path : "Library";
    }

    public void RunActions()
    {
      // Clearing afterwards keeps a second call from repeating the same steps.
      Actions.ForEach(action => action());
      Actions.Clear();
    }

    /// <summary>
    /// Removes the object under the path from the library and the path map, with what it holds and
    /// the bindings that connect a removed end point, adds all of them to the removed objects, and
    /// takes the removed PDUs out of every signal's PDU mappings.
    /// </summary>
    public void Remove(string path, ICollection<IFBModelObject> removed)
    {
      // Only the first object under the path is removed; an unknown path yields nothing and
      // reaches the default case.
      switch (Paths[path].FirstOrDefault())
      {
        case Namespace ns:
          (((Namespace)ns.ParentNamespace)?.Namespaces ?? Library.Namespaces).Remove(ns);
          Drop(ns, removed);
          break;
        case CommunicationObject co:
          ((Namespace)co.Namespace).CommunicationObjects.Remove(co);
          Drop(co, removed);
          break;
        case FunctionalEndPoint fep:
          var owner = (CommunicationObject)fep.CommunicationObject;
          owner.FEPs.Remove(fep);
          // ToList snapshots the matches before AllBindings is changed; bindings with no end
          // points, or other ones, stay.
          foreach (IBinding binding in owner.Bindings.AllBindings.Where(b => b.SourceFEP == fep || b.TargetFEP == fep).ToList())
          {
            owner.Bindings.AllBindings.RemoveElement(binding);
            Drop(binding, removed);
          }
          Drop(fep, removed);
          break;
        default:
          Console.WriteLine($"Error: nothing to remove under the path '{path}'.");
          break;
      }
      // Dropping the slots keeps visitor phases and merges away from removed owners, bindings
      // included; their lists in infos are no longer written, since Write walks the tree.
      Slots.RemoveAll(slot => slot.Owner is IFBModelObject owner && removed.Contains(owner));
      foreach (Signal signal in CommunicationObjects.OfType<Signal>())
      {
        // Every removed PDU, including one inside a removed namespace or from an earlier call,
        // leaves each remaining signal's mappings, so Write emits no path that cannot resolve.
        removed.OfType<IPDU>().ToList().ForEach(signal.PDUMappings.RemoveElement);
      }
    }

    private void Drop(IFBModelObject removedObject, ICollection<IFBModelObject> removed)
    {
      removed.Add(removedObject);
      IEnumerable<IFBModelObject> held = Enumerable.Empty<IFBModelObject>();
      if (removedObject is Namespace ns)
      {
        held = ns.Namespaces.Concat<IFBModelObject>(ns.CommunicationObjects);
      }
      else if (removedObject is CommunicationObject co)
      {
        held = co.FEPs.Concat<IFBModelObject>(co.Bindings.AllBindings);
      }
      if (removedObject is IFunctionBusObject fbObject)
      {
        // Remove takes the object out of its parent's list but keeps its parent link, so Path
        // still gives the registered key; every value under that key goes.
        Paths.Remove(fbObject.Path);
      }
      foreach (IFBModelObject heldObject in held.ToList())
      {
        Drop(heldObject, removed);
      }
    }

    private static IEnumerable<Namespace> AllNamespaces(Namespace ns)
    {
      return new[] { ns }.Concat(ns.Namespaces.SelectMany(AllNamespaces));
    }

    private void Register(IFunctionBusObject fbObject)
    {
      // Path comes from the parent links, so the name and parent must be set first, as each caller
      // here does; duplicate paths keep every object, in order.
      Paths.Add(fbObject.Path, fbObject);
      pathFromObject[fbObject] = fbObject.Path;
    }

    private Namespace LoadNamespace(XElement element, Namespace ns)
    {
      ns.Name = (string)element.Attribute("Name");
      Register(ns);
      foreach (XElement child in element.Elements())
      {
        switch (child.Name.LocalName)
        {
          case "Namespace": LoadNamespace(child, ns.Add(new Namespace())); break;
          case "Signal": LoadCommunicationObject(child, ns.Add(new Signal())); break;
          case "PDU": LoadCommunicationObject(child, ns.Add(new PDU())); break;
          default: LoadInfo(ns, child); break;
        }
      }
      return ns;
    }

    private void LoadCommunicationObject(XElement element, CommunicationObject co)
    {
      co.Name = (string)element.Attribute("Name");
      Register(co);
      foreach (XElement child in element.Elements())
      {
        switch (child.Name.LocalName)
        {
          case "PDUMapping":
            // The attribute holds the full dotted path Write emits; a path with no PDU under it
            // adds an issue when the action runs and leaves the mapping out.
            string pduPath = (string)child.Attribute("PDU");
            Actions.Add(() =>
            {
              IPDU pdu = Paths.Resolve<IPDU>(pduPath, co, "PDU mapping", Issues);
              if (pdu != null)
              {
                ((Signal)co).PDUMappings.AddElement(pdu);
              }
            });
            break;
          case "FEP":
            // A missing Source gives false and a missing State the real state; a State that is no
            // enum name makes Enum.Parse throw, which aborts the whole load.
            var fep = co.AddFEP(new FunctionalEndPoint
            {
              Name = (string)child.Attribute("Name"),
              IsSourceFEP = (bool?)child.Attribute("Source") ?? false,
              State = Enum.Parse<FEPState>((string)child.Attribute("State") ?? nameof(FEPState.FEP_STATE_REAL))
            });
            Register(fep);
            child.Elements().ToList().ForEach(info => LoadInfo(fep, info));
            break;
          case "Binding":
            // Ends are looked up among end points already read for this object, so FEP elements
            // must come first; an unknown or missing name gives null.
            var binding = co.AddBinding(new Binding
            {
              SourceFEP = co.FEPs.FirstOrDefault(f => f.Name == (string)child.Attribute("Source")),
              TargetFEP = co.FEPs.FirstOrDefault(f => f.Name == (string)child.Attribute("Target")),
              Type = Enum.Parse<BindingType>((string)child.Attribute("Type") ?? nameof(BindingType.BT_CLIENT_SERVER)),
              IsActive = (bool?)child.Attribute("IsActive") ?? false,
              Part = Part
            });
            // Each child replaces the binding's AdditionalInfo and adds a slot, so only the last
            // one is kept.
            child.Elements().ToList().ForEach(info => LoadInfo(binding, info));
            break;
          default:
            LoadInfo(co, child);
            break;
        }
      }
    }

    private void LoadInfo(object owner, XElement element)
    {
      // A null info means the provider does not know the element either; it is left out of the
      // model and therefore out of the written file.
      provider.LoadAdditionalInfoFromFile(out IProviderSpecificInfo info, element, out List<IValidationIssue> issues);
      Issues.AddRange(issues);
      if (info == null)
      {
        Console.WriteLine($"Error: {PathOf(owner)}: unknown element <{element.Name}> is left out.");
        return;
      }
      if (owner is IBinding binding)
      {
        binding.AdditionalInfo = info;
        binding.Provider = provider.ProviderType;
        Slots.Add((owner, 0));
        return;
      }
      if (!infos.TryGetValue(owner, out var list))
      {
        infos[owner] = list = new List<IProviderSpecificInfo>();
      }
      list.Add(info);
      // Index is the position in the owner's list, e.g. the third info of an end point gives (fep,
      // 2).
      Slots.Add((owner, list.Count - 1));
    }

    /// <summary>
    /// Writes the host's own elements, and hands each of the provider's objects to the provider
    /// in its place.
    /// </summary>
    public string Write()
    {
      var text = new StringWriter();
      // Disposing the writer at the end of the using block flushes it before ToString reads the
      // text.
      using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
      {
        provider.InitializeForSave(Part);
        writer.WriteStartElement("Library");
        Library.Namespaces.ForEach(ns => WriteNamespace(writer, ns));
        WriteInfos(writer, Library);
        writer.WriteEndElement();
      }
      return text.ToString();
    }

    private void WriteNamespace(XmlWriter writer, Namespace ns)
    {
      writer.WriteStartElement("Namespace");
      writer.WriteAttributeString("Name", ns.Name);
      // Order: child namespaces, communication objects (PDU mappings, end points, bindings, own
      // infos), then the namespace's infos; end points precede bindings so reload finds the ends a
      // binding names.
      ns.Namespaces.ForEach(child => WriteNamespace(writer, child));
      foreach (CommunicationObject co in ns.CommunicationObjects)
      {
        writer.WriteStartElement(co is Signal ? "Signal" : "PDU");
        writer.WriteAttributeString("Name", co.Name);
        foreach (IPDU pdu in (co as Signal)?.PDUMappings ?? Enumerable.Empty<IPDU>())
        {
          writer.WriteStartElement("PDUMapping");
          writer.WriteAttributeString("PDU", pdu.Path);
          writer.WriteEndElement();
        }
        foreach (FunctionalEndPoint fep in co.FEPs)
        {
          writer.WriteStartElement("FEP");
          writer.WriteAttributeString("Name", fep.Name);
          if (fep.IsSourceFEP)
          {
            writer.WriteAttributeString("Source", "true");
          }
          writer.WriteAttributeString("State", fep.State.ToString());
          WriteInfos(writer, fep);
          writer.WriteEndElement();
        }
        foreach (IBinding binding in co.Bindings.AllBindings)
        {
          writer.WriteStartElement("Binding");
          if (binding.SourceFEP != null)
          {
            writer.WriteAttributeString("Source", binding.SourceFEP.Name);
          }
          if (binding.TargetFEP != null)
          {
            writer.WriteAttributeString("Target", binding.TargetFEP.Name);
          }
          writer.WriteAttributeString("Type", binding.Type.ToString());
          // XML's lowercase true or false, which the bool conversion on load reads back.
          writer.WriteAttributeString("IsActive", binding.IsActive.ToInvariantString());
          if (binding.AdditionalInfo != null)
          {
            Store(writer, binding.AdditionalInfo);
          }
          writer.WriteEndElement();
        }
        WriteInfos(writer, co);
        writer.WriteEndElement();
      }
      WriteInfos(writer, ns);
      writer.WriteEndElement();
    }

    private void WriteInfos(XmlWriter writer, object owner)
    {
      if (infos.TryGetValue(owner, out var list))
      {
        list.ForEach(info => Store(writer, info));
      }
    }

    private void Store(XmlWriter writer, IProviderSpecificInfo info)
    {
      provider.StoreAdditionalInfoToFile(info, writer, out List<IValidationIssue> issues);
      Issues.AddRange(issues);
    }
  }
}
