/*
 * Strips references to already-removed objects from abstract-binding nodes, so a node that
 * survives no longer points at a removed binding, client endpoint, event signal or PDU. The caller
 * must pass a RemoveIncompleteObjectsData to SetVisitorSpecificData before any Visit call, because
 * every Visit reads and writes that shared object. Each Visit also resets the incomplete flag, so
 * none of these node kinds is marked incomplete here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;



namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency
{
    internal class RemoveInvalidObjectsVisitor : HierarchicalVisitor
    {
        /// <summary>
        /// Shared per-traversal state: removedObjects is the lookup set of deleted objects, and
        /// isObjectIncomplete is the flag each Visit resets.
        /// </summary>
        private RemoveIncompleteObjectsData data;

        private List<IValidationIssue> issues;

        public RemoveInvalidObjectsVisitor(ILibraryVisitor baseVisitor, List<IValidationIssue> issues) : base(baseVisitor)
        {
            this.issues = issues;
        }

        public override void SetVisitorSpecificData(object data)
        {
            // The cast throws InvalidCastException if any other type is passed.
            this.data = (RemoveIncompleteObjectsData)data;
        }

        public override void Visit(IAbstractBinding node)
        {
            data.isObjectIncomplete = false;
            IBinding binding = node.Binding;
            if (binding != null && data.removedObjects.Contains(binding))
            {
                // Only the reference is cleared; the abstract binding node itself stays.
                node.Binding = null;
            }
        }

        public override void Visit(IABServerEventOrPduSubscription node)
        {
            data.isObjectIncomplete = false;
            IEditableObjectList<IFunctionalEndPoint> staticallySubscribedClients = node.StaticallySubscribedClients;
            if (staticallySubscribedClients.Size > 0)
            {
                uint index = 0;
                while (index < staticallySubscribedClients.Size)
                {
                    IFunctionalEndPoint element = staticallySubscribedClients.GetElement(index);
                    if (data.removedObjects.Contains(element))
                    {
                        // Removal shifts later elements down, so the index is not advanced. For
                        // example, in a list of 3, removing index 1 leaves size 2 with the former
                        // third element now at index 1, which is checked next.
                        staticallySubscribedClients.RemoveElement(element);
                        continue;
                    }
                    index++;
                }
            }
        }

        public override void Visit(IABClientServerEventSubscription node)
        {
            data.isObjectIncomplete = false;
            IEditableObjectList<ISignal> subscribedEvents = node.SubscribedEvents;
            if (subscribedEvents.Size > 0)
            {
                uint index = 0;
                while (index < subscribedEvents.Size)
                {
                    ISignal element = subscribedEvents.GetElement(index);
                    if (data.removedObjects.Contains(element))
                    {
                        // Same in-place pruning as for subscribed clients: the index stays put
                        // after a removal.
                        subscribedEvents.RemoveElement(element);
                        continue;
                    }
                    index++;
                }
            }
        }

        public override void Visit(IABClientServerPDUSubscription node)
        {
            data.isObjectIncomplete = false;
            IEditableObjectList<IPDU> subscribedPDUs = node.SubscribedPDUs;
            if (subscribedPDUs.Size > 0)
            {
                uint index = 0;
                while (index < subscribedPDUs.Size)
                {
                    IPDU element = subscribedPDUs.GetElement(index);
                    if (data.removedObjects.Contains(element))
                    {
                        // Same in-place pruning pattern, applied to PDUs.
                        subscribedPDUs.RemoveElement(element);
                        continue;
                    }
                    index++;
                }
            }
        }

        public override void Visit(IABFepProperties node)
        {
            // Only the flag is reset; these nodes hold no references that are pruned here.
            data.isObjectIncomplete = false;
        }
    }
    internal static class ExtensionMethods
    {
        public static string ObjectName(this IFBModelObject obj)
        {
            // Uses the runtime class name, not the interface name.
            return obj.GetType().Name;
        }
    }
}
