/*
 * Builds a small library for the tests and initializes the shared provider to load into its part.
 * The library is a namespace Body holding signal Speed and PDU Frame, with end points Tx and Rx on
 * Speed, each registered under its path. Tests load and store provider objects as XML through it,
 * and call RunActions to carry out the actions the provider queued in Actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;
using Xunit;

// The provider is one shared instance, so its tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AbstractBindingApi.Tests
{
  /// <summary>
  /// Does the host's part for the tests: a small library registered by path, and the provider
  /// initialized for loading into it.
  /// </summary>
  internal class Host
  {
    /// <summary>
    /// The same provider instance serves every Host, and each constructor initializes it again.
    /// </summary>
    public readonly IAdditionalPersistencyProvider Provider = AdditionalPersistencyProvider.Instance;
    public readonly LibraryPart Part = new LibraryPart();
    public readonly MultiDictionary<string, object> Paths = new MultiDictionary<string, object>();
    public readonly List<Action> Actions = new List<Action>();
    public readonly Namespace Body;
    public readonly Signal Speed;
    public readonly PDU Frame;
    public readonly FunctionalEndPoint Tx;
    public readonly FunctionalEndPoint Rx;

    public Host()
    {
      Body = new Namespace { Name = "Body", Part = Part };
      Speed = Body.Add(new Signal { Name = "Speed" });
      Frame = Body.Add(new PDU { Name = "Frame" });
      Tx = Speed.AddFEP(new FunctionalEndPoint { Name = "Tx", IsSourceFEP = true });
      Rx = Speed.AddFEP(new FunctionalEndPoint { Name = "Rx", State = FEPState.FEP_STATE_SIMULATED });
      foreach (IFunctionBusObject o in new IFunctionBusObject[] { Body, Speed, Frame, Tx, Rx })
      {
        Paths.Add(o.Path, o);
      }
      // Load needs this call first; the later-actions list and the reverse path map are fresh and
      // are not kept.
      Provider.InitializeForLoad(Part, Actions, new List<Action>(), Paths, new Dictionary<object, string>());
    }

    public T Load<T>(string xml, out List<IValidationIssue> issues)
    {
      Provider.LoadAdditionalInfoFromFile(out IProviderSpecificInfo node, XElement.Parse(xml), out issues);
      return (T)node;
    }

    public T Load<T>(string xml)
    {
      T node = Load<T>(xml, out var issues);
      // This overload is for input that must load without any issue.
      Assert.Empty(issues);
      return node;
    }

    public void RunActions()
    {
      // Runs a copy of the list, so actions that add to Actions do not disturb the loop; Clear
      // afterward keeps a second call from running them again.
      foreach (Action action in Actions.ToList())
      {
        action();
      }
      Actions.Clear();
    }

    public XElement Store(IProviderSpecificInfo node, out List<IValidationIssue> issues)
    {
      var text = new StringBuilder();
      // Fragment conformance lets the writer take a lone element with no document around it.
      // Disposing the writer flushes the text before it is parsed, and XElement.Parse needs
      // exactly one root element.
      using (var writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
      {
        Provider.InitializeForSave(Part);
        Provider.StoreAdditionalInfoToFile(node, writer, out issues);
      }
      return XElement.Parse(text.ToString());
    }

    public static IssueType[] Types(IEnumerable<IValidationIssue> issues)
    {
      return issues.Select(issue => issue.Type).ToArray();
    }
  }
}
