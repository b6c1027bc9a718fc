/*
 * Rebuilds the object references of subscription nodes in two stages. During the visit, it records
 * the paths of the objects each node currently lists. It then queues a deferred action that clears
 * that list and re-adds whatever each recorded path resolves to. SetVisitorSpecificData must
 * supply a ResetReferencesData before any subscription node is visited: its Actions list receives
 * the deferred work, and its ObjectsFromPath and Issues are used when the work runs. Abstract
 * bindings and FEP properties get no work here.
 */
using System;
using System.Collections.Generic;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency
{    
    /// <summary>
    /// Resets all concrete references from the Abstract Binding API model.
    /// </summary>
    /// <remarks>
    /// The references are later restored from the binding objects.
    /// </remarks>
    internal class ResetReferencesVisitor : HierarchicalVisitor
    {
        /// <summary>
        /// Every subscription Visit override below reads this field. If it has not been set, those
        /// overrides throw a NullReferenceException.
        /// </summary>
        private ResetReferencesData data;
        
        public ResetReferencesVisitor(ILibraryVisitor baseVisitor) : base(baseVisitor) { }
                
        #region IAdditionalInfoVisitor

        public override void SetVisitorSpecificData(object data)
        {
            // The cast throws InvalidCastException for any object that is not a
            // ResetReferencesData. A null argument passes the cast and leaves the field null.
            this.data = (ResetReferencesData)data;
        }

        /// <remarks>
        /// The concrete binding reference is restored after the binding is processed.
        /// </remarks>
        public override void Visit(IAbstractBinding node)
        {
        }

        /// <summary>
        /// Paths are read now, while the list still holds the current objects. The rebuild happens
        /// only when the owner of data.Actions invokes the queued delegate, so the list is
        /// unchanged until then.
        /// </summary>
        public override void Visit(IABServerEventOrPduSubscription node)
        {
            IEditableObjectList<IFunctionalEndPoint> clients = node.StaticallySubscribedClients;
            List<string> staticallySubscribedClientsPaths = new List<string>();
            for (uint i = 0; i < clients.Size; i++)
            {
                IFunctionalEndPoint fep = clients.GetElement(i);
                // Null entries are skipped, so they do not survive the rebuild. An object listed
                // twice yields two paths and is re-added twice.
                if (fep != null)
                {
                    staticallySubscribedClientsPaths.Add(fep.Path);
                }
            }

            data.Actions.Add(new Action(() =>
            {
                // Clearing first leaves the list holding only the resolved objects, in captured
                // order. A path that resolves to null is left out, so the list can shrink. An
                // empty capture leaves the list empty.
                node.StaticallySubscribedClients.Clear();
                foreach (var path in staticallySubscribedClientsPaths)
                {
                    // Resolution receives the node, a label naming the property and the shared
                    // issues list along with the path.
                    var fep = data.ObjectsFromPath.Resolve<IFunctionalEndPoint>(path, node, "Property 'StaticallySubscribedClient'", data.Issues);
                    if (fep != null)
                    {                        
                        node.StaticallySubscribedClients.AddElement(fep);
                    }
                }   
            }));
        }

        /// <summary>
        /// Uses the same capture-then-rebuild scheme as for statically subscribed clients, applied
        /// to the subscribed event signals.
        /// </summary>
        public override void Visit(IABClientServerEventSubscription node)
        {
            IEditableObjectList<ISignal> events = node.SubscribedEvents;
            List<string> subscribedEventsPaths = new List<string>();
            for (uint i = 0; i < events.Size; i++)
            {
                ISignal signal = events.GetElement(i);
                if (signal != null)
                {
                    subscribedEventsPaths.Add(signal.Path);
                }
            }

            data.Actions.Add(new Action(() =>
            {
                node.SubscribedEvents.Clear();
                foreach (var path in subscribedEventsPaths)
                {
                    var signal = data.ObjectsFromPath.Resolve<ISignal>(path, node, "Property 'SubscribedEvent'", data.Issues);
                    if (signal != null)
                    {
                        node.SubscribedEvents.AddElement(signal);
                    }
                }   
            }));
        }

        /// <summary>
        /// Uses the same scheme again, applied to the subscribed PDUs.
        /// </summary>
        public override void Visit(IABClientServerPDUSubscription node)
        {
            IEditableObjectList<IPDU> pdus = node.SubscribedPDUs;
            List<string> subscribedPDUsPaths = new List<string>();
            for (uint i = 0; i < pdus.Size; i++)
            {
                IPDU pdu = pdus.GetElement(i);
                if (pdu != null)
                {
                    subscribedPDUsPaths.Add(pdu.Path);
                }
            }

            data.Actions.Add(new Action(() =>
            {
                node.SubscribedPDUs.Clear();
                foreach (var path in subscribedPDUsPaths)
                {
                    var pdu = data.ObjectsFromPath.Resolve<IPDU>(path, node, "Property 'SubscribedPDU'", data.Issues);
                    if (pdu != null)
                    {
                        node.SubscribedPDUs.AddElement(pdu);
                    }
                }   
            }));
        }

        
        /// <summary>
        /// No paths are captured and no action is queued for FEP properties.
        /// </summary>
        public override void Visit(IABFepProperties node) { }
        #endregion
    }
}
