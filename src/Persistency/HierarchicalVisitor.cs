using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency
{
    /// <summary>
    /// A visitor to be used in hierarchical visits, i.e. composite visitors.
    /// </summary>
    /// <remarks>
    /// This visitor has an inner visitor, whose Visit methods shall be called from its own Visit methods
    /// at the correct spot, i.e. just before or after the own specific functionality.
    /// </remarks>
    internal class HierarchicalVisitor : IAdditionalInfoVisitor, ILibraryVisitor
    {
        /// <summary>
        /// Inner visitor that receives the forwarded PreVisit, PostVisit and
        /// Visit(IFunctionBusObject) calls; the library and library part are always read from it.
        /// </summary>
        protected ILibraryVisitor mBaseVisitor;

        /// <summary>
        /// Only derived classes construct this visitor; each one wraps another visitor, so visitors
        /// can be stacked into a chain.
        /// </summary>
        protected HierarchicalVisitor(ILibraryVisitor baseVisitor)
        {
            mBaseVisitor = baseVisitor;
        }

        #region IVisitor members

        public IFunctionBusLibrary Library
        {
            get { return mBaseVisitor.Library; }
        }

        public ILibraryPart LibraryPart
        {
            get { return mBaseVisitor.LibraryPart; }
        }

        /// <remarks>
        /// The implementation in this class simply forwards the call to the inner visitor.
        /// Derived classes need ti call this method in their PreVisit methods before or after
        /// invoking their own specific functionality.
        /// </remarks>
        public virtual void PreVisit(object node)
        {
            // Forwarding keeps the inner visitor's PreVisit in step with this one; a derived
            // override that skips base.PreVisit cuts the rest of the chain off from this node.
            mBaseVisitor.PreVisit(node);
        }

        /// <remarks>
        /// The implementation in this class simply forwards the call to the inner visitor.
        /// Derived classes need ti call this method in their PostVisit methods before or after
        /// invoking their own specific functionality.
        /// </remarks>
        public virtual void PostVisit(object node)
        {
            // As with PreVisit, an override that skips this call leaves the inner visitor's
            // PostVisit for the node unrun.
            mBaseVisitor.PostVisit(node);
        }

        /// <remarks>
        /// The implementation in this class does nothing.
        /// Derived classes need to override this method to perform their specific functionality.
        /// </remarks>        
        public virtual void Visit(IFBModelObject node)
        {
        }

        /// <remarks>
        /// The implementation in this class simply forwards the call to the inner visitor.
        /// Derived classes need to call this method in their Visit methods before or after
        /// invoking their own specific functionality.
        /// </remarks>        
        public virtual void Visit(IFunctionBusObject node)
        {
            // Only this Visit overload forwards to the inner visitor; Visit(IFBModelObject),
            // VisitCoreObject and the additional-info overloads do not.
            mBaseVisitor.Visit(node);
        }

        /// <remarks>
        /// The implementation in this class does nothing.
        /// Derived classes need to override this method to perform their specific functionality.
        /// </remarks>        
        public virtual void VisitCoreObject(IFunctionBusObject coreObject)
        {
        }
        #endregion

        #region IAdditionalInfoVisitor

        /// <summary>
        /// Dispatches the call to the correct Visit method.
        /// </summary>
        public virtual void VisitAdditionalInfoObject(IFBModelObject node)
        {
            // Order of the type tests decides the overload when a node implements more than one
            // interface: the first match wins and the rest are skipped. A node matching none of
            // the five types is ignored silently.
            if (node is IAbstractBinding)
                Visit((IAbstractBinding)node);

            else if (node is IABServerEventOrPduSubscription)
                Visit((IABServerEventOrPduSubscription)node);

            else if (node is IABClientServerEventSubscription)
                Visit((IABClientServerEventSubscription)node);

            else if (node is IABClientServerPDUSubscription)
                Visit((IABClientServerPDUSubscription)node);

            else if (node is IABFepProperties)
                Visit((IABFepProperties)node);
        }

        /// <remarks>
        /// The implementation in this class does nothing.
        /// Derived classes need to override this method to perform their specific functionality.
        /// </remarks>        
        public virtual void Visit(IAbstractBinding node)
        {
        }

        /// <remarks>
        /// The implementation in this class does nothing.
        /// Derived classes need to override this method to perform their specific functionality.
        /// </remarks>        
        public virtual void Visit(IABServerEventOrPduSubscription node)
        {
        }

        /// <remarks>
        /// The implementation in this class does nothing.
        /// Derived classes need to override this method to perform their specific functionality.
        /// </remarks>        
        public virtual void Visit(IABClientServerEventSubscription node)
        {
        }

        /// <remarks>
        /// The implementation in this class does nothing.
        /// Derived classes need to override this method to perform their specific functionality.
        /// </remarks>        
        public virtual void Visit(IABClientServerPDUSubscription node)
        {
        }

        /// <remarks>
        /// The implementation in this class does nothing.
        /// Derived classes need to override this method to perform their specific functionality.
        /// </remarks>        
        public virtual void Visit(IABFepProperties node)
        {
        }

        /// <summary>
        /// No-op by default; visitors that need per-run state, such as the reset visitor, override
        /// this to receive it before visiting.
        /// </summary>
        public virtual void SetVisitorSpecificData(object data)
        {
        }
        #endregion
    }
}
