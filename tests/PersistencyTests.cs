/*
 * Tests the abstract-binding persistency provider through the Host fixture. XML fragments of the
 * five provider-specific kinds are loaded, their deferred reference actions are run, and the
 * objects are stored back and compared with the source. The tests check the issue types the
 * provider reports. Issues raised by deferred actions, or by a parse action given the wrong
 * object, are only reported by the provider's next Load or Store call. Dotted paths such as
 * 'Body.Speed.Rx' resolve to the fixture's Speed, Frame, Rx and Tx objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Vector.CANoe.FunctionBus.AbstractBindingApi;
using Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Xunit;

namespace AbstractBindingApi.Tests
{
  public class PersistencyTests
  {
    /// <summary>
    /// There is one fragment per kind, and each carries Provider and Creator so the Store round
    /// trip below can compare it with XNode.DeepEquals. References inside the fragments are written
    /// as dotted paths.
    /// </summary>
    private const string Binding = "<AbstractBinding Name='Fast' Delay='10' UsePDUMapping='true' Provider='DefProvAbstractBindingApi' Creator='DefProvUser'/>";
    private const string Server = "<ABServerEventOrPduSubscription IsActive='false' Provider='DefProvAbstractBindingApi' Creator='DefProvUser'>"
      + "<StaticallySubscribedClients><StaticallySubscribedClient FunctionalEndPoint='Body.Speed.Rx'/></StaticallySubscribedClients></ABServerEventOrPduSubscription>";
    private const string Events = "<ABClientServerEventSubscription IsActive='true' Provider='DefProvAbstractBindingApi' Creator='DefProvUser'>"
      + "<SubscribedEvents><SubscribedEvent Signal='Body.Speed'/></SubscribedEvents></ABClientServerEventSubscription>";
    private const string Pdus = "<ABClientServerPDUSubscription IsActive='true' Provider='DefProvAbstractBindingApi' Creator='DefProvUser'>"
      + "<SubscribedPDUs><SubscribedPDU PDU='Body.Frame'/></SubscribedPDUs></ABClientServerPDUSubscription>";
    private const string Fep = "<ABFepProperties NoAddress='true' Provider='DefProvAbstractBindingApi' Creator='DefProvUser'/>";

    [Fact]
    public void ProviderRegistersWithTheHost()
    {
      var host = new Host();
      // The host holds the provider's shared Instance, not an object of its own.
      Assert.Same(AdditionalPersistencyProvider.Instance, host.Provider);
      Assert.Equal(DefinitionProvider.DefProvAbstractBindingApi, host.Provider.ProviderType);
      // Each loaded fragment is mapped to the single registered type it is an instance of.
      // Comparing the result with Types shows that every fragment gives a distinct type, and that
      // Types holds exactly these five, in the order Binding, Server, Events, Pdus, Fep.
      var loaded = new[] { Binding, Server, Events, Pdus, Fep }.Select(xml => host.Load<IProviderSpecificInfo>(xml)).ToList();
      Assert.Equal(loaded.Select(node => host.Provider.Types.Single(type => type.IsInstanceOfType(node))), host.Provider.Types);

      // The parse actions are keyed first by interface name, then by attribute name. Each action
      // reads that attribute from the given element into the given model object.
      var parseActions = (Dictionary<string, Dictionary<string, Action<XElement, IFBModelObject>>>)host.Provider.GetParseActions();
      var fep = (IABFepProperties)loaded[4];
      // Loading the Fep fragment set NoAddress to true, so a false value shows the action
      // overwrote it from the element passed in.
      parseActions["IABFepProperties"]["NoAddress"](new XElement("ABFepProperties", new XAttribute("NoAddress", "false")), fep);
      Assert.False(fep.NoAddress);
      // A property action given an object of another kind reports it with the next call.
      parseActions["IAbstractBinding"]["Name"](new XElement("AbstractBinding"), fep);
      // The Fep fragment itself is valid, so the WrongElementForPath issue can only come from the
      // misused action just before it.
      host.Load<IABFepProperties>(Fep, out var issues);
      Assert.Equal(new[] { IssueType.WrongElementForPath }, Host.Types(issues));
    }

    [Fact]
    public void LoadReadsEachKindAndResolvesReferencesByPath()
    {
      var host = new Host();
      var binding = host.Load<IAbstractBinding>(Binding);
      var server = host.Load<IABServerEventOrPduSubscription>(Server);
      // Unlike Events, this fragment has no IsActive, Provider or Creator attribute. The
      // assertions below still expect IsActive to be true and the provider type to be set.
      var events = host.Load<IABClientServerEventSubscription>("<ABClientServerEventSubscription><SubscribedEvents><SubscribedEvent Signal='Body.Speed'/></SubscribedEvents></ABClientServerEventSubscription>");
      var pdus = host.Load<IABClientServerPDUSubscription>(Pdus);
      var fep = host.Load<IABFepProperties>(Fep);
      // Paths are not resolved at load time, so the client list stays empty until the host's
      // actions run.
      Assert.Equal(0u, server.StaticallySubscribedClients.Size);

      // Running the actions twice adds each reference once.
      host.Actions.ToList().ForEach(action => action());
      host.RunActions();

      // The text values '10' and 'true' are parsed into a ulong Delay and a bool UsePDUMapping.
      Assert.Equal(("Fast", 10UL, true), (binding.Name, binding.Delay, binding.UsePDUMapping));
      Assert.False(server.IsActive);
      Assert.Same(host.Rx, Assert.Single(server.StaticallySubscribedClients));
      Assert.True(events.IsActive);
      Assert.Same(host.Speed, Assert.Single(events.SubscribedEvents));
      Assert.Same(host.Frame, Assert.Single(pdus.SubscribedPDUs));
      Assert.True(fep.NoAddress);
      Assert.All(new IProviderSpecificInfo[] { binding, server, events, pdus, fep }, node =>
      {
        Assert.Equal(DefinitionProvider.DefProvAbstractBindingApi, node.ProviderType);
        // All five objects are attached to the host's part.
        Assert.Same(host.Part, node.Part);
      });
    }

    [Fact]
    public void LoadReportsUnknownAttributesAndTagsAndValuesThatDoNotParse()
    {
      var host = new Host();
      // 'soon' does not parse as a ulong and 'maybe' does not parse as a bool, and Speed is not an
      // attribute of AbstractBinding.
      var binding = host.Load<IAbstractBinding>("<AbstractBinding Delay='soon' UsePDUMapping='maybe' Speed='1'/>", out var issues);
      Assert.Equal(new[] { IssueType.InvalidValue, IssueType.InvalidValue, IssueType.UnknownElement }, Host.Types(issues));
      // Values that fail to parse leave the defaults: Delay 0 and UsePDUMapping false. Name is
      // null because the fragment has none.
      Assert.Equal((0UL, false, null), (binding.Delay, binding.UsePDUMapping, binding.Name));

      // The fragment holds five faults: the Color attribute, the Extra and Other elements, the
      // Kind attribute, and a SubscribedPDU with no PDU attribute. Only the last of these is a
      // MissingValue.
      host.Load<IABClientServerPDUSubscription>("<ABClientServerPDUSubscription Color='red'><Extra/><SubscribedPDUs>"
        + "<Other/><SubscribedPDU PDU='Body.Frame' Kind='x'/><SubscribedPDU/></SubscribedPDUs></ABClientServerPDUSubscription>", out issues);
      Assert.Equal(new[] { IssueType.UnknownElement, IssueType.UnknownElement, IssueType.MissingValue, IssueType.UnknownElement, IssueType.UnknownElement },
        Host.Types(issues));
      // The description of an unknown-tag issue names the tag.
      Assert.Contains(issues, issue => issue.Description.Contains("Other"));
    }

    [Fact]
    public void UnresolvablePathIsDroppedWithAnIssue()
    {
      var host = new Host();
      // Body.Gone names nothing, and Body.Speed names a communication object rather than an end
      // point. Both are dropped, so only Body.Speed.Tx stays in the list.
      var server = host.Load<IABServerEventOrPduSubscription>("<ABServerEventOrPduSubscription><StaticallySubscribedClients>"
        + "<StaticallySubscribedClient FunctionalEndPoint='Body.Gone'/><StaticallySubscribedClient FunctionalEndPoint='Body.Speed'/>"
        + "<StaticallySubscribedClient FunctionalEndPoint='Body.Speed.Tx'/></StaticallySubscribedClients></ABServerEventOrPduSubscription>");
      host.RunActions();
      Assert.Same(host.Tx, Assert.Single(server.StaticallySubscribedClients));
      // The issues of the actions are handed out with the provider's next call.
      host.Store(server, out var issues);
      Assert.Equal(new[] { IssueType.UnresolvedReference, IssueType.UnresolvedReference }, Host.Types(issues));
      // The first issue belongs to the first unresolved path, and it is attached to the
      // subscription object that held that path.
      Assert.Contains("Body.Gone", issues[0].Description);
      Assert.Same(server, Assert.Single(issues[0].AffectedElements));
    }

    [Fact]
    public void StoreWritesBackWhatWasLoaded()
    {
      var host = new Host();
      foreach (string xml in new[] { Binding, Server, Events, Pdus, Fep })
      {
        // Each fragment is loaded, resolved and stored in turn. An empty issue list shows that the
        // Load and RunActions before it left no issue pending.
        var node = host.Load<IProviderSpecificInfo>(xml);
        host.RunActions();
        XElement stored = host.Store(node, out var issues);
        Assert.Empty(issues);
        // DeepEquals compares attributes in order and as text. Store must therefore write them in
        // the fragment's order and in the same form, for example Delay='10'. The stored XML
        // doubles as the failure message.
        Assert.True(XNode.DeepEquals(XElement.Parse(xml), stored), stored.ToString());
      }
    }

    [Fact]
    public void StoreReportsAReferenceWithoutPath()
    {
      var host = new Host();
      var events = host.Load<IABClientServerEventSubscription>("<ABClientServerEventSubscription/>");
      events.SubscribedEvents.AddElement(host.Speed);
      // This new Signal has no path to write.
      events.SubscribedEvents.AddElement(new Signal());
      XElement stored = host.Store(events, out var issues);
      // Only host.Speed is written, as its path. The Signal without a path is left out and becomes
      // a single InternalError issue at Error severity.
      Assert.Equal(new[] { "Body.Speed" }, stored.Descendants("SubscribedEvent").Select(e => (string)e.Attribute("Signal")));
      IValidationIssue issue = Assert.Single(issues);
      Assert.Equal((SeverityLevel.Error, IssueType.InternalError), (issue.Severity, issue.Type));
    }
  }
}
