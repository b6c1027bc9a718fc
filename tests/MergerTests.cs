/*
 * Tests the provider's merger against the Host library: three-way merges of each provider object
 * kind, clones and comparisons. The merger shares the host's Actions and path registry. Merged and
 * cloned references therefore stay empty until host.RunActions resolves them by path. The merger
 * is given a separate target part, and the class is itself the conflict handler. Recorded
 * conflicts and validation issues collect in fields that the tests inspect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANoe.FunctionBus.AbstractBindingApi;
using Vector.CANoe.FunctionBus.AbstractBindingApi.Merging;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Xunit;

namespace AbstractBindingApi.Tests
{
  public class MergerTests : IConflictHandler
  {
    private readonly Host host = new Host();
    private readonly LibraryPart target = new LibraryPart();
    private readonly List<ConflictInfo> conflicts = new List<ConflictInfo>();
    private readonly List<IValidationIssue> issues = new List<IValidationIssue>();
    private readonly IMerger merger;

    public MergerTests()
    {
      merger = host.Provider.CreateMerger(new Dictionary<DefinitionProvider, IMerger>(), host.Actions, new List<Action>(),
        host.Paths, new Dictionary<object, string>(), conflicts, issues);
      merger.SetTargetPart(target);
    }

    /// <summary>
    /// Decides each conflict for incoming.
    /// </summary>
    public object Resolve(ConflictInfo conflict)
    {
      // Taking incoming makes a resolved conflict visible: in the first test Delay comes out as
      // incoming's 20, not local's 30.
      return conflict.Incoming;
    }

    private MergeResult Merge<T>(T original, T incoming, T local, out T merged) where T : IFBModelObject
    {
      // "Body.Speed" is the prefix the merger puts before property names in conflict paths, as in
      // "Body.Speed.Delay".
      MergeResult result = merger.MergeAdditionalInfoObjects(original, incoming, local, out IFBModelObject mergedObject, null, "Body.Speed", this);
      merged = (T)mergedObject;
      return result;
    }

    private static IABServerEventOrPduSubscription Server(params IFunctionalEndPoint[] clients)
    {
      var server = AbstractBindingAPIModelFactory.CreateABServerEventOrPduSubscription();
      // Clients are added in argument order; path comparison counts that order.
      clients.ToList().ForEach(server.StaticallySubscribedClients.AddElement);
      return server;
    }

    [Fact]
    public void MergeTakesEachSidesChangeAndRecordsConflicts()
    {
      var original = host.Load<IAbstractBinding>("<AbstractBinding Name='A' Delay='10' UsePDUMapping='false'/>");
      var incoming = host.Load<IAbstractBinding>("<AbstractBinding Name='A' Delay='20' UsePDUMapping='true'/>");
      var local = host.Load<IAbstractBinding>("<AbstractBinding Name='B' Delay='30' UsePDUMapping='true'/>");

      // Name: incoming equals original A, so local's B stays. Delay: 10, 20 and 30 all differ, so
      // it is the one conflict and the handler picks 20. UsePDUMapping: incoming and local agree
      // on true.
      Assert.Equal(MergeResult.Conflict, Merge(original, incoming, local, out var merged));

      Assert.Equal(("B", 20UL, true), (merged.Name, merged.Delay, merged.UsePDUMapping));
      Assert.Equal(DefinitionProvider.DefProvAbstractBindingApi, merged.ProviderType);
      Assert.Same(target, merged.Part);
      ConflictInfo conflict = Assert.Single(conflicts);
      Assert.Equal(("Body.Speed.Delay", 10UL, 20UL, 30UL), (conflict.Path, conflict.Original, conflict.Incoming, conflict.Local));
    }

    [Fact]
    public void MergeOfEachKindTakesIncomingsChangeAndResolvesMergedPaths()
    {
      var rx2 = host.Speed.AddFEP(new FunctionalEndPoint { Name = "Rx2" });
      host.Paths.Add(rx2.Path, rx2);
      // Old is never added to Paths, so it cannot be resolved once the actions run.
      var unregistered = new FunctionalEndPoint { Name = "Old", CommunicationObject = host.Speed };
      // Incoming drops Tx and adds Rx2; local adds an end point that is gone when the actions run.
      var server = Server(host.Tx, host.Rx);
      var incomingServer = Server(host.Rx, rx2);
      incomingServer.IsActive = true;
      // Local's paths less Tx, which incoming removed from original, plus Rx2, which incoming
      // added, give Rx, Old, Rx2. IsActive changed only in incoming, so it is taken.
      Assert.Equal(MergeResult.Changes, Merge(server, incomingServer, Server(host.Tx, host.Rx, unregistered), out var mergedServer));

      var events = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
      var incomingEvents = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
      incomingEvents.SubscribedEvents.AddElement(host.Speed);
      // Original and local are the same object, so incoming's added Speed is the only difference.
      Assert.Equal(MergeResult.Changes, Merge(events, incomingEvents, events, out var mergedEvents));

      var pdus = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
      var incomingPdus = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
      incomingPdus.SubscribedPDUs.AddElement(host.Frame);
      Assert.Equal(MergeResult.Changes, Merge(pdus, incomingPdus, pdus, out var mergedPdus));

      var fep = AbstractBindingAPIModelFactory.CreateABFepProperties();
      var incomingFep = AbstractBindingAPIModelFactory.CreateABFepProperties();
      incomingFep.NoAddress = true;
      Assert.Equal(MergeResult.Changes, Merge(fep, incomingFep, fep, out var mergedFep));
      // With the sides swapped only local changed NoAddress, so nothing changes and local's true
      // is kept.
      Assert.Equal(MergeResult.NoChanges, Merge(fep, fep, incomingFep, out var keptFep));

      // The clients are filled only when the actions resolve the merged paths.
      Assert.Empty(mergedServer.StaticallySubscribedClients);
      host.RunActions();

      Assert.True(mergedServer.IsActive);
      // Old's path has no entry, so it is left out and becomes the single issue, naming
      // Body.Speed.Old.
      Assert.Equal(new IFunctionalEndPoint[] { host.Rx, rx2 }, mergedServer.StaticallySubscribedClients);
      Assert.Same(host.Speed, Assert.Single(mergedEvents.SubscribedEvents));
      Assert.Same(host.Frame, Assert.Single(mergedPdus.SubscribedPDUs));
      Assert.True(mergedFep.NoAddress && keptFep.NoAddress);
      Assert.Contains("Body.Speed.Old", Assert.Single(issues).Description);
      Assert.Empty(conflicts);
    }

    [Fact]
    public void MergeOfAnUnknownOriginalGivesLocal()
    {
      var local = AbstractBindingAPIModelFactory.CreateABFepProperties();
      // An original that is no provider object, such as an end point, or null gives ORIGINAL and
      // hands back local itself.
      Assert.Equal(MergeResult.ORIGINAL, Merge<IFBModelObject>(host.Tx, local, local, out var merged));
      Assert.Same(local, merged);
      Assert.Equal(MergeResult.ORIGINAL, Merge<IFBModelObject>(null, local, local, out merged));
      Assert.Same(local, merged);
    }

    [Fact]
    public void CloneCopiesValuesAndFillsReferencesByPath()
    {
      var binding = host.Load<IAbstractBinding>("<AbstractBinding Name='Fast' Delay='10' UsePDUMapping='true'/>");
      var server = Server(host.Tx, host.Rx);
      server.IsActive = true;
      var events = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
      events.SubscribedEvents.AddElement(host.Speed);
      var pdus = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
      pdus.SubscribedPDUs.AddElement(host.Frame);
      var fep = AbstractBindingAPIModelFactory.CreateABFepProperties();
      fep.NoAddress = true;
      var originals = new IProviderSpecificInfo[] { binding, server, events, pdus, fep };

      var clones = originals.Select(info => (IProviderSpecificInfo)merger.CloneAdditionalInfoObject(info)).ToList();
      // Like merged references, the cloned clients are filled only by the actions.
      Assert.Equal(0u, ((IABServerEventOrPduSubscription)clones[1]).StaticallySubscribedClients.Size);
      host.RunActions();

      Assert.All(originals.Zip(clones), pair =>
      {
        Assert.NotSame(pair.First, pair.Second);
        // A deep comparison after the actions shows that every value and resolved reference came
        // across.
        Assert.True(merger.CompareAdditionalInfoObjects(pair.First, pair.Second, true));
        Assert.Same(target, pair.Second.Part);
      });
      Assert.Null(merger.CloneAdditionalInfoObject(null));
      Assert.Null(merger.CloneAdditionalInfoObject(host.Tx));
    }

    [Fact]
    public void CompareGoesDeepOnlyWhenAskedAndCachesOnlyDeepResults()
    {
      var first = host.Load<IAbstractBinding>("<AbstractBinding Name='Fast' Delay='10'/>");
      var slower = host.Load<IAbstractBinding>("<AbstractBinding Name='Fast' Delay='20'/>");
      var renamed = host.Load<IAbstractBinding>("<AbstractBinding Name='Slow' Delay='10'/>");
      // Delay differs, so deep and shallow comparison both tell these apart; shallow comparison
      // also sees the name and the kind.
      Assert.False(merger.CompareAdditionalInfoObjects(first, slower, true));
      Assert.False(merger.CompareAdditionalInfoObjects(first, slower, false));
      Assert.False(merger.CompareAdditionalInfoObjects(first, renamed, false));
      Assert.False(merger.CompareAdditionalInfoObjects(first, AbstractBindingAPIModelFactory.CreateABFepProperties(), false));
      Assert.True(merger.CompareAdditionalInfoObjects(null, null, true));
      Assert.False(merger.CompareAdditionalInfoObjects(first, null, true));

      // The same paths compare equal shallow; deep, the referenced end points' content counts too.
      var changedRx = new FunctionalEndPoint { Name = "Rx", CommunicationObject = host.Speed, State = FEPState.FEP_STATE_REAL };
      // changedRx is a separate object named Rx on Speed, so its path matches host.Rx's. Shallow
      // comparison goes by path and finds the servers equal; deep comparison reaches the end
      // points, whose State differs.
      Assert.True(merger.CompareAdditionalInfoObjects(Server(host.Tx, host.Rx), Server(host.Tx, changedRx), false));
      Assert.False(merger.CompareAdditionalInfoObjects(Server(host.Tx, host.Rx), Server(host.Tx, changedRx), true));
      // The same end points in the other order are unequal, because path lists compare in order.
      Assert.False(merger.CompareAdditionalInfoObjects(Server(host.Tx, host.Rx), Server(host.Rx, host.Tx), false));

      // A comparer of its own, starting with an empty cache of pair results.
      var comparer = new AbstractBindingAPIComparer(new Dictionary<DefinitionProvider, IMerger>());
      var second = host.Load<IAbstractBinding>("<AbstractBinding Name='Fast' Delay='10'/>");
      Assert.True(comparer.CompareBaseIAbstractBinding(first, second));
      second.Name = "Changed";
      // first and second stay the same two objects, and the cache is keyed by that pair of
      // references, so a kept result would outlive the rename. The next two calls are expected to
      // see it.
      Assert.True(comparer.CompareBaseIAbstractBinding(first, second));
      Assert.False(comparer.CompareBaseIAbstractBinding2(first, second, false));
      Assert.False(comparer.CompareIAbstractBinding(first, second, true, false));
    }
  }
}
