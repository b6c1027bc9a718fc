/*
 * Checks the abstract binding model in the Validate phase and restores binding back-references in
 * the Export phase. Every problem found is added to the shared issues list as an error with an
 * auto-fix that edits the model when invoked. Abstract bindings are checked for a negative delay
 * and for PDU mapping without a signal or without its mappings. For each communication object, it
 * flags real endpoints reached by an abstract-binding-API binding. It also flags a mix of
 * client/server pair bindings and missing pair bindings when no all-endpoint binding exists. In
 * any other phase these overrides only call the base methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency
{
    /// <summary>
    /// Common functionality for the simple visitors.
    /// </summary>
    internal class SimpleVisitor : HierarchicalVisitor
    {
        /// <summary>
        /// Owned by the caller and shared with it; this visitor only appends to it.
        /// </summary>
        private List<IValidationIssue> issues;
        /// <summary>
        /// Chooses which of the two branches in the overrides runs. Only Validate and Export are
        /// acted on.
        /// </summary>
        private VisitPhase phase;

        public SimpleVisitor(ILibraryVisitor baseVisitor, VisitPhase phase, List<IValidationIssue> issues)
            : base(baseVisitor)
        {
            this.phase = phase;
            this.issues = issues;
        }

        /// <remarks>
        /// Checks misusages of the abstract binding model:
        /// - use abstract bindings for PDU mappings.
        /// - use negative sender delays.
        /// </remarks>
        public override void Visit(IAbstractBinding binding)
        {
            base.Visit(binding);

            // Both checks run independently, so one binding can add two issues: a negative delay
            // and a PDU mapping problem.
            if (phase == VisitPhase.Validate)
            {
                if (binding.Delay < 0)
                {
                    issues.Add(new ValidationIssue()
                    {
                        Severity = SeverityLevel.Error,
                        Type = IssueType.IntegritySpec,
                        Description = binding.ObjectName() + ": Abstract binding delay must be non-negative.",
                        AffectedElements = new List<IFBModelObject> { binding },
                        AutoFixes = new List<IAutoFix>
                        {
                            new AutoFix
                            {
                                // The auto-fix captures this binding and sets its delay only when
                                // invoked, not when the issue is created.
                                Action = () => binding.Delay = 0,
                                Description = "Set delay to 0"
                            }
                        }
                    });
                }
                // PDU mapping needs the bound communication object to be a signal that has at
                // least one PDU mapping. The two failures are reported with different descriptions
                // but the same fix.
                if (binding.UsePDUMapping)
                {
                    ICommunicationObject co = binding.Binding.CommunicationObject;
                    // The null test comes before the signal cast in the branch below. Because of
                    // it, that cast only sees objects whose type is CO_TYPE_SIGNAL.
                    if (co == null || co.ObjectType != COType.CO_TYPE_SIGNAL)
                    {
                        issues.Add(new ValidationIssue()
                            {
                                Severity = SeverityLevel.Error,
                                Type = IssueType.IntegritySpec,
                                Description = binding.ObjectName() + ": Abstract binding can use PDU mapping only for signals.",
                                AffectedElements = new List<IFBModelObject> { binding },
                                AutoFixes = new List<IAutoFix>
                                {
                                    new AutoFix
                                    {
                                        Action = () => { binding.UsePDUMapping = false; },
                                        Description = "Don't use PDU mapping"
                                    }
                                }
                            });
                    }
                    else if (((ISignal)co).PDUMappings.Size == 0)
                    {
                        // This is the case of a signal whose PDUMappings list is empty. Turning
                        // off PDU mapping is offered instead of adding mappings.
                        issues.Add(new ValidationIssue()
                        {
                            Severity = SeverityLevel.Error,
                            Type = IssueType.IntegritySpec,
                            Description = binding.ObjectName() + ": Abstract binding set to use PDU mapping, but no mappings given.",
                            AffectedElements = new List<IFBModelObject> { binding },
                            AutoFixes = new List<IAutoFix>
                                {
                                    new AutoFix
                                    {
                                        Action = () => { binding.UsePDUMapping = false; },
                                        Description = "Don't use PDU mapping"
                                    }
                                }
                        });
                    }
                }                
            }
        }

        /// <remarks>
        /// If at least one client/server binding is missing where it is not needed then all client/server
        /// bindings are prohibited.
        /// </remarks>
        public override void VisitCoreObject(IFunctionBusObject node)
        {
            base.VisitCoreObject(node);

            // Only communication objects are checked. Other core objects reach neither branch.
            if (phase == VisitPhase.Validate
                && node is ICommunicationObject)
            {
                ICommunicationObject co = (ICommunicationObject)node;

                // An active binding with neither endpoint set covers all endpoint combinations.
                // When one exists, the pair scan below is skipped, so no subset issue can arise.
                IBinding abstractBinding = co.Bindings.AllBindings.FirstOrDefault(b => (b.SourceFEP == null) && (b.TargetFEP == null) && b.IsActive);

                // Together with missingBindings this marks the forbidden mix. For example, with
                // source S1, targets T1 and T2, an active client/server binding S1→T1 and nothing
                // for S1→T2, both flags become true and the issue below is raised.
                bool hasClientServerBindings = false; // at least one CSBinding
                bool missingBindings = false;

                // Real source endpoints are checked here and real target endpoints in the next
                // loop, so each real endpoint of the object is checked once.
                foreach (IFunctionalEndPoint fep in co.SourceFEPs)
                {
                    if (fep.State == FEPState.FEP_STATE_REAL)
                    {
                        CheckBindings(fep);
                    }
                    // Without braces, only the inner target loop depends on this test;
                    // CheckBindings above runs regardless.
                    if (abstractBinding == null)
                        foreach (IFunctionalEndPoint targetFep in co.TargetFEPs)
                        {
                            // Once both flags are set, the result cannot change. Leaving the inner
                            // loop early saves further lookups, but the outer loop still continues
                            // for CheckBindings.
                            if (missingBindings
                                && hasClientServerBindings)
                            {
                                break;
                            }

                            // Only the first active binding for this exact source and target pair
                            // counts.
                            IBinding binding = co.Bindings.AllBindings.FirstOrDefault(b => (b.SourceFEP == fep) && (b.TargetFEP == targetFep) && b.IsActive);
                            // A pair binding of any type other than client/server sets neither
                            // flag, so it neither triggers nor prevents the issue.
                            if (binding != null
                                && binding.Type == BindingType.BT_CLIENT_SERVER)
                            {
                                hasClientServerBindings = true;
                            }
                            else if (abstractBinding == null
                                && binding == null)
                            {
                                missingBindings = true;

                            }
                        }
                }
                // Target endpoints are not part of the pair scan; they are only checked for a real
                // state here.
                foreach (IFunctionalEndPoint fep in co.TargetFEPs)
                {
                    if (fep.State == FEPState.FEP_STATE_REAL)
                    {
                        CheckBindings(fep);
                    }
                }
                // Missing pairs alone, or client/server pairs alone, are accepted. Only the
                // combination is reported, once per communication object.
                if (missingBindings
                    && hasClientServerBindings)
                {
                    issues.Add(new ValidationIssue()
                    {
                        Severity = SeverityLevel.Error,
                        Type = IssueType.ManagementSpec,
                        Description = co.Path + ": Abstract binding can't be used for only a subset of the endpoint combinations.",
                        AffectedElements = new List<IFBModelObject> { co },
                        AutoFixes = new List<IAutoFix>
                                    {
                                        new AutoFix
                                        {
                                            Action = () =>
                                                        {
                                                            // The fix creates an abstract binding with zero
                                                            // delay, places it in the part of the object's root
                                                            // namespace and links it both ways to a new binding.
                                                            IAbstractBinding binding = AbstractBindingAPIModelFactory.CreateAbstractBinding();
                                                            binding.Delay = 0;
                                                            binding.Name = "Immediate";
                                                            binding.ProviderType = DefinitionProvider.DefProvAbstractBindingApi;
                                                            binding.Creator = DefinitionProvider.DefProvAbstractBindingApi;
                                                            binding.Part = GetCOPart(co);

                                                            IBinding coBinding = GeneralApiModelFactory.CreateBinding();
                                                            coBinding.IsActive = true;
                                                            coBinding.AdditionalInfo = binding;
                                                            binding.Binding = coBinding;
                                                            coBinding.Bindings = co.Bindings;
                                                            coBinding.CommunicationObject = co;
                                                            coBinding.IsCallReturnBinding = false;
                                                            coBinding.Provider = DefinitionProvider.DefProvAbstractBindingApi;
                                                            // Both endpoints are left null, which makes the new
                                                            // binding the all-endpoint binding that the check at
                                                            // the top of this method looks for.
                                                            coBinding.SourceFEP = null;
                                                            coBinding.TargetFEP = null;
                                                            coBinding.Type = BindingType.BT_CLIENT_SERVER;
                                                            coBinding.Part = binding.Part;

                                                            // Once added, a later validation finds this binding
                                                            // and skips the pair scan, so the subset issue is no
                                                            // longer raised.
                                                            co.Bindings.AddToAllBindings(coBinding);
                                                        },
                                            Description = "Add an abstract binding for all endpoint combinations."
                                        }
                                    }
                    });
                }
            }
            else if (phase == VisitPhase.Export
                && node is ICommunicationObject)
            {
                var co = (ICommunicationObject)node;
                // Every binding of the object is passed on; UpdateBindingReference ignores those
                // that carry no abstract binding from this provider.
                foreach (var binding in co.Bindings.AllBindings)
                {
                    UpdateBindingReference(binding);
                }
            }
        }

        private void UpdateBindingReference(IBinding binding)
        {
            // All three conditions must hold. A missing additional info, another provider, or an
            // object of another type leaves the binding untouched.
            if (binding.AdditionalInfo != null
                && binding.AdditionalInfo.ProviderType == DefinitionProvider.DefProvAbstractBindingApi
                && binding.AdditionalInfo is IAbstractBinding)
            {
                ((IAbstractBinding)binding.AdditionalInfo).Binding = binding;
            }
        }

        /// <summary>
        /// Raises at most one issue per endpoint. The loop stops at the first opposite endpoint
        /// joined to it by an abstract-binding-API binding. An endpoint with no opposite endpoints
        /// never raises the issue.
        /// </summary>
        private void CheckBindings(IFunctionalEndPoint fep)
        {
            // The endpoints on the opposite side: target endpoints for a source endpoint,
            // and source endpoints for a target endpoint.
            var oppositeEndpoints = fep.IsSourceFEP ? fep.CommunicationObject.TargetFEPs : fep.CommunicationObject.SourceFEPs;

            bool hasAbstractBindings = false;
            foreach (IFunctionalEndPoint otherEp in oppositeEndpoints)
            {
                // Arguments are ordered as source then target, whichever side fep is on, so
                // HasAbstractBinding always receives a real source–target pair.
                if (HasAbstractBinding(fep.IsSourceFEP ? fep : otherEp, fep.IsSourceFEP ? otherEp : fep))
                {
                    hasAbstractBindings = true;
                    break;
                }
            }
            if (hasAbstractBindings)
            {
                issues.Add(new ValidationIssue()
                {
                    Severity = SeverityLevel.Error,
                    Type = IssueType.ManagementSpec,
                    Description = fep.Path + ": The state of a FEP must not be real if abstract binding is used.",
                    AffectedElements = new List<IFBModelObject> { fep },
                    AutoFixes = new List<IAutoFix>
                                    {
                                        new AutoFix
                                        {
                                            Action = () =>
                                                        {
                                                            fep.State = FEPState.FEP_STATE_SIMULATED;
                                                        },
                                            Description = "Set state to simulated."
                                        }
                                    }
                });
            }
        }

        /// <summary>
        /// Looks first for any active binding with no source endpoint. Only when none exists does
        /// it fall back to the binding for this exact pair. Either way, the result is true only if
        /// the binding found has the abstract binding API as its provider.
        /// </summary>
        private bool HasAbstractBinding(IFunctionalEndPoint sourceFEP, IFunctionalEndPoint targetFEP)
        {
            // This lookup ignores both arguments' roles in the pair. When such a binding exists,
            // every pair of the communication object gets the same result.
            IBinding binding = sourceFEP.CommunicationObject.Bindings.AllBindings.FirstOrDefault(b => (b.SourceFEP == null) && b.IsActive);
            if (binding == null)
            {
                binding = sourceFEP.CommunicationObject.Bindings.AllBindings.FirstOrDefault(b => (b.SourceFEP == sourceFEP) && (b.TargetFEP == targetFEP) && b.IsActive);
            }
            if (binding != null && binding.Provider == DefinitionProvider.DefProvAbstractBindingApi)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expects co.Namespace to be non-null. Walks parent links up to the root namespace and
        /// returns the part that root belongs to.
        /// </summary>
        private static ILibraryPart GetCOPart(ICommunicationObject co)
        {
            INamespace ns = co.Namespace;
            while (ns.ParentNamespace != null)
            {
                ns = ns.ParentNamespace;
            }
            return ns.Part;
        }
    }
}
