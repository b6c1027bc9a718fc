/*
 * Drives the provider's additional-info visitor through the host's visit phases and checks what
 * each phase does to abstract-binding objects. Run builds a visitor for one phase, hands it the
 * phase data, and visits the fixture Body's communication objects before the given info objects.
 * PreflightCheck drops references to removed objects. ExplicitReferenceResets queues actions that
 * refill reference lists from paths. Export links each abstract binding of this provider back to
 * its binding. Validate reports issues, and the tests apply each issue's single auto-fix and
 * validate again.
 */
using System.Collections.Generic;
using System.Linq;
using Vector.CANoe.FunctionBus.AbstractBindingApi;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;
using Xunit;

namespace AbstractBindingApi.Tests
{
  public class VisitorTests
  {
    /// <summary>
    /// Runs one phase as the host does: the visitor from the provider gets the phase data, then
    /// every communication object and the given abstract-binding objects.
    /// </summary>
    private static List<IValidationIssue> Run(Host host, VisitPhase phase, object data, params IFBModelObject[] infos)
    {
      var issues = new List<IValidationIssue>();
      // The LibraryVisitor only has LibraryPart set to the fixture's part. Any issue the visitor
      // raises lands in the list created above, which Run returns.
      IAdditionalInfoVisitor visitor = host.Provider.CreateVisitor(new LibraryVisitor { LibraryPart = host.Part }, phase, issues);
      visitor.SetVisitorSpecificData(data);
      foreach (CommunicationObject co in host.Body.CommunicationObjects)
      {
        visitor.VisitCoreObject(co);
      }
      foreach (IFBModelObject info in infos)
      {
        visitor.VisitAdditionalInfoObject(info);
      }
      return issues;
    }

    /// <summary>
    /// Creates an abstract binding tagged with this provider and attaches it as the AdditionalInfo
    /// of a new, active client/server binding on co. The info's own Binding link is not set here;
    /// Export or the test sets it.
    /// </summary>
    private static IAbstractBinding AbstractBinding(CommunicationObject co, IFunctionalEndPoint source, IFunctionalEndPoint target,
      bool usePDUMapping = false)
    {
      IAbstractBinding info = AbstractBindingAPIModelFactory.CreateAbstractBinding();
      info.ProviderType = DefinitionProvider.DefProvAbstractBindingApi;
      info.UsePDUMapping = usePDUMapping;
      co.AddBinding(new Binding { SourceFEP = source, TargetFEP = target, IsActive = true, Type = BindingType.BT_CLIENT_SERVER,
        Provider = DefinitionProvider.DefProvAbstractBindingApi, AdditionalInfo = info });
      return info;
    }

    /// <summary>
    /// Export, then Validate, as the host runs them; the auto-fixes of the issues are applied.
    /// </summary>
    private static List<IValidationIssue> Validate(Host host, params IFBModelObject[] infos)
    {
      Run(host, VisitPhase.Export, null, infos);
      return Run(host, VisitPhase.Validate, null, infos);
    }

    /// <summary>
    /// Fails unless the issue offers exactly one auto-fix with the expected description, then runs
    /// that fix, which changes the model in place.
    /// </summary>
    private static void Fix(IValidationIssue issue, string description)
    {
      IAutoFix fix = Assert.Single(issue.AutoFixes);
      Assert.Equal(description, fix.Description);
      fix.Action();
    }

    [Fact]
    public void PreflightCheckDropsReferencesToRemovedObjects()
    {
      var host = new Host();
      var rx2 = host.Speed.AddFEP(new FunctionalEndPoint { Name = "Rx2" });
      var server = AbstractBindingAPIModelFactory.CreateABServerEventOrPduSubscription();
      new[] { host.Tx, host.Rx, rx2 }.ToList().ForEach(server.StaticallySubscribedClients.AddElement);
      var events = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
      events.SubscribedEvents.AddElement(host.Speed);
      var pdus = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
      pdus.SubscribedPDUs.AddElement(host.Frame);
      var removed = AbstractBinding(host.Speed, host.Tx, host.Rx);
      removed.Binding = host.Speed.Bindings.AllBindings.Single();
      var kept = AbstractBinding(host.Frame, null, null);
      kept.Binding = host.Frame.Bindings.AllBindings.Single();
      var fep = AbstractBindingAPIModelFactory.CreateABFepProperties();
      // Tx, Rx, Speed and the binding of 'removed' count as removed. rx2, Frame and the binding of
      // 'kept' do not.
      var data = new RemoveIncompleteObjectsData { removedObjects = { host.Tx, host.Rx, host.Speed, removed.Binding } };

      foreach (IFBModelObject info in new IFBModelObject[] { server, events, pdus, removed, kept, fep })
      {
        // The flag is set before each object and must be cleared by the visitor. This holds even
        // for objects with no removed reference, such as fep, which counts as complete after the
        // check.
        data.isObjectIncomplete = true;
        Assert.Empty(Run(host, VisitPhase.PreflightCheck, data, info));
        Assert.False(data.isObjectIncomplete);
      }

      // Expected results: server keeps only rx2, events loses Speed, its only entry, and pdus
      // keeps Frame. 'removed' loses its Binding link and 'kept' keeps it.
      Assert.Same(rx2, Assert.Single(server.StaticallySubscribedClients));
      Assert.Empty(events.SubscribedEvents);
      Assert.Same(host.Frame, Assert.Single(pdus.SubscribedPDUs));
      Assert.Null(removed.Binding);
      Assert.NotNull(kept.Binding);
    }

    [Fact]
    public void ReferenceResetRefillsListsFromTheirPaths()
    {
      var host = new Host();
      var server = AbstractBindingAPIModelFactory.CreateABServerEventOrPduSubscription();
      server.StaticallySubscribedClients.AddElement(host.Tx);
      server.StaticallySubscribedClients.AddElement(host.Rx);
      var events = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
      events.SubscribedEvents.AddElement(host.Speed);
      var pdus = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
      pdus.SubscribedPDUs.AddElement(host.Frame);
      // ObjectsFromPath is the host's own path dictionary. The visitor only queues actions, so
      // changes made to the dictionary before those actions run still affect the result.
      var data = new ResetReferencesData { ObjectsFromPath = host.Paths };
      Assert.Empty(Run(host, VisitPhase.ExplicitReferenceResets, data, server, events, pdus));

      // The host replaces the receiving end point and drops the PDU before it runs the actions.
      var newRx = new FunctionalEndPoint { Name = "Rx", CommunicationObject = host.Speed };
      host.Paths.Remove("Body.Speed.Rx");
      host.Paths.Add(newRx.Path, newRx);
      host.Paths.Remove("Body.Frame");
      // Each queued action rebuilds a list from the paths of the objects it held. Body.Speed.Tx
      // and Body.Speed find the same objects as before, Body.Speed.Rx now finds newRx, and
      // Body.Frame finds nothing, which becomes the single issue in data.Issues.
      data.Actions.ForEach(action => action());

      // The refilled list keeps the original order, with newRx in the place Rx had.
      Assert.Equal(new IFunctionalEndPoint[] { host.Tx, newRx }, server.StaticallySubscribedClients);
      Assert.Same(host.Speed, Assert.Single(events.SubscribedEvents));
      Assert.Empty(pdus.SubscribedPDUs);
      IValidationIssue issue = Assert.Single(data.Issues);
      Assert.Equal(IssueType.UnresolvedReference, issue.Type);
      Assert.Contains("Body.Frame", issue.Description);
    }

    [Fact]
    public void ExportPointsEachAbstractBindingBackAtItsBinding()
    {
      var host = new Host();
      var own = AbstractBinding(host.Speed, host.Tx, host.Rx);
      // Tagging the info with the user provider makes Export skip it, so its Binding link stays
      // null.
      var foreign = AbstractBinding(host.Speed, null, null);
      foreign.ProviderType = DefinitionProvider.DefProvUser;
      // This binding has no AdditionalInfo, and Export must pass over it without raising an issue.
      host.Speed.AddBinding(new Binding { IsActive = true });

      Assert.Empty(Run(host, VisitPhase.Export, null));

      // 'own' was added first, so its binding is element 0 of Speed's bindings.
      Assert.Same(host.Speed.Bindings.AllBindings.GetElement(0), own.Binding);
      Assert.Null(foreign.Binding);
    }

    [Fact]
    public void ValidateFlagsARealEndPointWithAnAbstractBinding()
    {
      var host = new Host();
      // Only Tx is reported, and the description starts with its path.
      var info = AbstractBinding(host.Speed, host.Tx, host.Rx);

      IValidationIssue issue = Assert.Single(Validate(host, info));
      Assert.Equal((SeverityLevel.Error, IssueType.ManagementSpec), (issue.Severity, issue.Type));
      Assert.Equal("Body.Speed.Tx: The state of a FEP must not be real if abstract binding is used.", issue.Description);
      // The fix sets Tx to simulated, after which a second Validate reports nothing.
      Fix(issue, "Set state to simulated.");

      Assert.Equal(FEPState.FEP_STATE_SIMULATED, host.Tx.State);
      Assert.Empty(Validate(host, info));
    }

    [Fact]
    public void ValidateFlagsPDUMappingWhereTheCommunicationObjectHasNone()
    {
      var host = new Host();
      // Tx is made simulated so that the real-end-point check does not add an issue to this test.
      host.Tx.State = FEPState.FEP_STATE_SIMULATED;
      // onPdu and withoutObject sit on Frame, which Speed later uses as a PDU mapping. onSignal
      // sits on Speed, which has no PDU mappings yet.
      var onPdu = AbstractBinding(host.Frame, null, null, usePDUMapping: true);
      var withoutObject = AbstractBinding(host.Frame, null, null, usePDUMapping: true);
      var onSignal = AbstractBinding(host.Speed, host.Tx, host.Rx, usePDUMapping: true);
      Run(host, VisitPhase.Export, null);
      // This runs after Export has linked the binding, so the Validate phase below sees a binding
      // with no communication object.
      withoutObject.Binding.CommunicationObject = null;

      // The first two issues are for the bindings on Frame and on no object. The third is for the
      // signal that has no mapping.
      var issues = Run(host, VisitPhase.Validate, null, onPdu, withoutObject, onSignal);
      Assert.Equal(new[]
      {
        "AbstractBinding: Abstract binding can use PDU mapping only for signals.",
        "AbstractBinding: Abstract binding can use PDU mapping only for signals.",
        "AbstractBinding: Abstract binding set to use PDU mapping, but no mappings given."
      }, issues.Select(issue => issue.Description));
      Assert.All(issues, issue => Assert.Equal(IssueType.IntegritySpec, issue.Type));
      // Each fix clears UsePDUMapping on its own abstract binding.
      issues.ForEach(issue => Fix(issue, "Don't use PDU mapping"));
      Assert.All(new[] { onPdu, withoutObject, onSignal }, info => Assert.False(info.UsePDUMapping));

      // A signal with a PDU mapping may use it.
      onSignal.UsePDUMapping = true;
      // Giving Speed a PDU mapping is enough for the signal check to pass.
      host.Speed.PDUMappings.AddElement(host.Frame);
      Assert.Empty(Validate(host, onSignal));
    }

    [Fact]
    public void ValidateFlagsClientServerBindingsForOnlySomeEndPointPairs()
    {
      var host = new Host();
      host.Tx.State = FEPState.FEP_STATE_SIMULATED;
      // Speed now has the end points Tx, Rx and rx2. Only the Tx to Rx pair gets an active
      // client/server binding.
      var rx2 = host.Speed.AddFEP(new FunctionalEndPoint { Name = "Rx2", State = FEPState.FEP_STATE_SIMULATED });
      host.Speed.AddBinding(new Binding { SourceFEP = host.Tx, TargetFEP = host.Rx, IsActive = true, Type = BindingType.BT_CLIENT_SERVER });
      // The Tx to rx2 binding is sender/receiver and starts inactive.
      var inactive = host.Speed.AddBinding(new Binding { SourceFEP = host.Tx, TargetFEP = rx2, Type = BindingType.BT_SENDER_RECEIVER });

      // An inactive binding counts as missing.
      IValidationIssue issue = Assert.Single(Validate(host));
      Assert.Equal("Body.Speed: Abstract binding can't be used for only a subset of the endpoint combinations.", issue.Description);

      // A binding that is not client/server is neither missing nor a client/server one.
      inactive.IsActive = true;
      Assert.Empty(Validate(host));
      inactive.IsActive = false;

      // The fix appends one binding, which is why Last finds it below.
      Fix(Assert.Single(Validate(host)), "Add an abstract binding for all endpoint combinations.");
      IBinding covering = host.Speed.Bindings.AllBindings.Last();
      // The covering binding has no source or target end point. It is active, client/server, owned
      // by this provider, and placed in the host's part.
      Assert.Equal((null, null, true, BindingType.BT_CLIENT_SERVER, DefinitionProvider.DefProvAbstractBindingApi, host.Part),
        (covering.SourceFEP, covering.TargetFEP, covering.IsActive, covering.Type, covering.Provider, covering.Part));
      // The new AdditionalInfo is an abstract binding linked back to the covering binding, with
      // Delay 0. Validating with it then reports nothing.
      var info = Assert.IsAssignableFrom<IAbstractBinding>(covering.AdditionalInfo);
      Assert.Equal((covering, 0UL, DefinitionProvider.DefProvAbstractBindingApi), (info.Binding, info.Delay, info.ProviderType));
      Assert.Empty(Validate(host, info));
    }
  }
}
