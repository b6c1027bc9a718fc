using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vector.CANoe.FunctionBus;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Merging;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;
namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Merging
{
    /// <summary>
    /// Contains the code responsible for merging materializations of classes directly or indirectly derived from the Abstract Binding API.
    /// </summary>
    public class AbstractBindingApiLibraryMerge : BaseApiLibraryMerge
    {
        /// <summary>
        /// Holds the comparer used for this run.
        /// </summary>
        protected AbstractBindingAPIComparer mAbstractBindingAPIComparer;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>Is protected to avoid accidential instantiation (since an instance is not directly needed). It is also not
        /// private to allow usage from sub classes.</remarks>
        protected AbstractBindingApiLibraryMerge(List<Action> actions, List<Action> laterActions, Dictionary<DefinitionProvider, IMerger> providers, ComparerBase comparer, 
            List<ConflictInfo> conflicts, List<IValidationIssue> validationIssues, 
            MultiDictionary<string, object> objectsFromPath, Dictionary<object, string> pathFromObjects)
            : base(actions, laterActions, providers, comparer, conflicts, validationIssues, objectsFromPath, pathFromObjects)
        {
            // The base comparer must be an AbstractBindingAPIComparer. Any other type makes this
            // cast throw an InvalidCastException during construction.
            this.mAbstractBindingAPIComparer = (AbstractBindingAPIComparer) mBaseComparer;
        }

        #region IAbstractBinding
        /// <summary>
        /// Uses a three way merge algorithm to merge IAbstractBinding objects taking into account the merge
        /// semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IAbstractBinding</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the merged object. Used for the purpose of creating user
        /// friendly exception messages.</param>
        /// <param name="original">The object from which the two other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging change so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have
        /// changes 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property is to be picked whenever 
        /// a user disagrees with, or cannot choose the more appropriate value.</param>
        /// <returns>A merged object. This merged object is created in the 'merged' namespace, 
        /// which itself is derived from the 'local' namespace.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected virtual Tuple<MergeResult, IAbstractBinding> MergeIAbstractBinding(string path, IFBModelObject parent, IAbstractBinding original, IAbstractBinding incoming, IAbstractBinding local, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            // A fresh object is created from the factory for every merge. None of the three inputs
            // is modified, and all merged values are written onto this new instance.
            IAbstractBinding merged = AbstractBindingAPIModelFactory.CreateAbstractBinding();
            MergeResult partialResult;

            partialResult = MergePropertiesForIAbstractBinding(path, parent, original, incoming, local, merged, conflictHandler);
            // retval starts as NoChanges, and each partial result is combined into it through
            // UpdateOverallResult.
            UpdateOverallResult(ref retval, partialResult);
            return new Tuple<MergeResult, IAbstractBinding>(retval, merged);
        }
        
        /// <summary>
        /// Uses a three way merge algorithm to merge the properties of IAbstractBinding objects taking into account the 
        /// merge semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IAbstractBinding</p>
        /// <p>Merged is an IAbstractBinding that was derived from the IAbstractBinding that has this
        /// functions name.</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the 'merged' value. Used for the purpose of 
        /// creating user friendly exception messages.</param>
        /// <param name="original">The object from which the other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging changes so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have changes 
        /// 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="merged">The merged object.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property 
        /// is to be picked whenever a user disagrees with, or cannot choose the more appropriate value.</param>
        protected virtual MergeResult MergePropertiesForIAbstractBinding(string path, IFBModelObject parent, IAbstractBinding original, IAbstractBinding incoming, IAbstractBinding local, IAbstractBinding merged, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            MergeResult partialResult = retval;
            
            // Merge the base interface
            partialResult = MergePropertiesForIProviderSpecificInfo(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            {
                // A property cannot be passed by ref, so the current value goes into a local
                // variable. MergeSimpleProperty decides the value from original, incoming and
                // local and writes it back through ref, and the line after copies it onto merged.
                var xName = merged.Name;
                // The path passed on is the object path plus ".Name", which identifies this
                // property to the conflict handler.
                partialResult = MergeSimpleProperty(original.Name, incoming.Name, local.Name, ref xName, merged, path + ".Name", conflictHandler);
                merged.Name = xName;
                UpdateOverallResult(ref retval, partialResult);
            }
            {
                var xDelay = merged.Delay;
                // Delay is merged the same way, identified to the conflict handler by path +
                // ".Delay".
                partialResult = MergeSimpleProperty(original.Delay, incoming.Delay, local.Delay, ref xDelay, merged, path + ".Delay", conflictHandler);
                merged.Delay = xDelay;
                UpdateOverallResult(ref retval, partialResult);
            }
            {
                var xUsePDUMapping = merged.UsePDUMapping;
                // UsePDUMapping is merged the same way, identified by path + ".UsePDUMapping".
                partialResult = MergeSimpleProperty(original.UsePDUMapping, incoming.UsePDUMapping, local.UsePDUMapping, ref xUsePDUMapping, merged, path + ".UsePDUMapping", conflictHandler);
                merged.UsePDUMapping = xUsePDUMapping;
                UpdateOverallResult(ref retval, partialResult);
            }

            return retval;
        }

        /// <summary>
        /// Creates a new <see cref="IAbstractBinding"/>. All references are copied to point to the 
        /// new materialization. The 'local' namespace.
        /// </summary>
        /// <param name="obj">The object that is to be cloned.</param>
        /// <returns>A clone of 'obj'.</returns>
        protected IAbstractBinding CloneIAbstractBinding(IAbstractBinding obj)
        {
            // A null input yields null, and no object is created.
            if (obj == null)
            {
                return null;
            }
            IAbstractBinding retval = AbstractBindingAPIModelFactory.CreateAbstractBinding();
            // Every property of an abstract binding is a plain value, so the clone is complete as
            // soon as this call returns.
            CopyPropertiesForIAbstractBinding(obj, retval);
            return retval;
        }
        
        /// <summary>
        /// Copies all property values from an 'source' object to an 'destination' object. The 'local' namespace. 
        /// Used for the 'cloning' operation.
        /// </summary>
        /// <param name="source">The object whose property values are to be copied.</param>
        /// <param name="dest">The object to which properties are to be copied to.</param>
        protected void CopyPropertiesForIAbstractBinding(IAbstractBinding source, IAbstractBinding dest)
        {
            // Base interface properties are copied first. The remaining properties are plain
            // values and are assigned directly.
            CopyPropertiesForIProviderSpecificInfo(source, dest);
            dest.Name = source.Name;
            dest.Delay = source.Delay;
            dest.UsePDUMapping = source.UsePDUMapping;
        }
        #endregion

        #region IABServerEventOrPduSubscription
        /// <summary>
        /// Uses a three way merge algorithm to merge IABServerEventOrPduSubscription objects taking into account the merge
        /// semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABServerEventOrPduSubscription</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the merged object. Used for the purpose of creating user
        /// friendly exception messages.</param>
        /// <param name="original">The object from which the two other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging change so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have
        /// changes 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property is to be picked whenever 
        /// a user disagrees with, or cannot choose the more appropriate value.</param>
        /// <returns>A merged object. This merged object is created in the 'merged' namespace, 
        /// which itself is derived from the 'local' namespace.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected virtual Tuple<MergeResult, IABServerEventOrPduSubscription> MergeIABServerEventOrPduSubscription(string path, IFBModelObject parent, IABServerEventOrPduSubscription original, IABServerEventOrPduSubscription incoming, IABServerEventOrPduSubscription local, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            // A fresh object receives the merge. Its client list is filled only later by the
            // actions queued during the property merge, so it is incomplete when returned.
            IABServerEventOrPduSubscription merged = AbstractBindingAPIModelFactory.CreateABServerEventOrPduSubscription();
            MergeResult partialResult;

            partialResult = MergePropertiesForIABServerEventOrPduSubscription(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            return new Tuple<MergeResult, IABServerEventOrPduSubscription>(retval, merged);
        }
        
        /// <summary>
        /// Uses a three way merge algorithm to merge the properties of IABServerEventOrPduSubscription objects taking into account the 
        /// merge semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABServerEventOrPduSubscription</p>
        /// <p>Merged is an IABServerEventOrPduSubscription that was derived from the IABServerEventOrPduSubscription that has this
        /// functions name.</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the 'merged' value. Used for the purpose of 
        /// creating user friendly exception messages.</param>
        /// <param name="original">The object from which the other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging changes so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have changes 
        /// 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="merged">The merged object.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property 
        /// is to be picked whenever a user disagrees with, or cannot choose the more appropriate value.</param>
        protected virtual MergeResult MergePropertiesForIABServerEventOrPduSubscription(string path, IFBModelObject parent, IABServerEventOrPduSubscription original, IABServerEventOrPduSubscription incoming, IABServerEventOrPduSubscription local, IABServerEventOrPduSubscription merged, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            MergeResult partialResult = retval;
            
            // Merge the base interface
            partialResult = MergePropertiesForIProviderSpecificInfo(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            {
                var xIsActive = merged.IsActive;
                // IsActive is merged as a simple value through a local variable, because a
                // property cannot be passed by ref.
                partialResult = MergeSimpleProperty(original.IsActive, incoming.IsActive, local.IsActive, ref xIsActive, merged, path + ".IsActive", conflictHandler);
                merged.IsActive = xIsActive;
                UpdateOverallResult(ref retval, partialResult);
            }


            // References to clients are not copied as objects. Only their paths come out of the
            // list merge, and each path is turned into an object inside an action queued on
            // mActions. The lookup therefore happens when that action runs, not here, so the
            // referenced end point only has to be registered in mObjectsFromPath by then, not at
            // this point in the merge.
            var mergedStaticallySubscribedClients = new List<string>();
            // The merged client references come back as path strings in
            // mergedStaticallySubscribedClients. merged.StaticallySubscribedClients is left
            // untouched by this call and is only filled by the queued actions below. The factory
            // method and MergeIFunctionalEndPoint are handed to MergePathLists together with the
            // three lists.
            partialResult = MergePathLists(original.StaticallySubscribedClients, incoming.StaticallySubscribedClients, local.StaticallySubscribedClients, mergedStaticallySubscribedClients, merged, conflictHandler, AbstractBindingAPIModelFactory.CreateFunctionalEndPointList, MergeIFunctionalEndPoint);
            
            foreach (var mergedStaticallySubscribedClientsRef in mergedStaticallySubscribedClients)
            {
                // Each queued action handles a single merged path. Three merged paths queue three
                // actions, and each action adds at most one element.
                mActions.Add(() => {
                    var resolvedClient = mObjectsFromPath.Resolve<IFunctionalEndPoint>(mergedStaticallySubscribedClientsRef, merged, "Property 'StaticallySubscribedClient'", mValidationIssues);
                    // When the path cannot be resolved, Resolve is given mValidationIssues and a
                    // property label, and the reference is simply not added. A dangling path in
                    // the merge result therefore leaves a shorter list rather than a null entry.
                    if (resolvedClient != null)
                    {
                        merged.StaticallySubscribedClients.AddElement(resolvedClient);
                    }
                });
            }
            // The overall result reflects only the outcome of the path list merge. A reference
            // that is dropped later because it fails to resolve does not change the MergeResult
            // returned here.
            UpdateOverallResult(ref retval, partialResult);

            return retval;
        }

        /// <summary>
        /// Creates a new <see cref="IABServerEventOrPduSubscription"/>. All references are copied to point to the 
        /// new materialization. The 'local' namespace.
        /// </summary>
        /// <param name="obj">The object that is to be cloned.</param>
        /// <returns>A clone of 'obj'.</returns>
        protected IABServerEventOrPduSubscription CloneIABServerEventOrPduSubscription(IABServerEventOrPduSubscription obj)
        {
            // A null input yields null, and no object is created or action queued.
            if (obj == null)
            {
                return null;
            }
            IABServerEventOrPduSubscription retval = AbstractBindingAPIModelFactory.CreateABServerEventOrPduSubscription();
            // The clone's IsActive is set at once, but its client list stays empty until the
            // queued actions run.
            CopyPropertiesForIABServerEventOrPduSubscription(obj, retval);
            return retval;
        }
        
        /// <summary>
        /// Copies all property values from an 'source' object to an 'destination' object. The 'local' namespace. 
        /// Used for the 'cloning' operation.
        /// </summary>
        /// <param name="source">The object whose property values are to be copied.</param>
        /// <param name="dest">The object to which properties are to be copied to.</param>
        protected void CopyPropertiesForIABServerEventOrPduSubscription(IABServerEventOrPduSubscription source, IABServerEventOrPduSubscription dest)
        {
            // Base interface properties and IsActive are copied directly. Only the list of
            // references is deferred.
            CopyPropertiesForIProviderSpecificInfo(source, dest);
            dest.IsActive = source.IsActive;
            // Referenced clients are not shared with the source. Each one is looked up again by
            // its path when the queued action runs, so dest ends up pointing at whatever object is
            // registered under that path at that time.
            foreach (var sourceElement in source.StaticallySubscribedClients)
            {
                // The path is read now, while source is at hand. The queued action only depends on
                // this string and on dest, not on the source element.
                var elementPath = sourceElement.Path;
                mActions.Add(() =>
                {
                    // An unresolved path is reported through mValidationIssues and the element is
                    // skipped. dest can therefore end up with fewer clients than source.
                    var element = mObjectsFromPath.Resolve<IFunctionalEndPoint>(elementPath, dest, "Property 'StaticallySubscribedClient'", mValidationIssues);
                    if (element != null)
                    {
                        dest.StaticallySubscribedClients.AddElement(element);
                    }
                });
            }
        }
        #endregion

        #region IABClientServerEventSubscription
        /// <summary>
        /// Uses a three way merge algorithm to merge IABClientServerEventSubscription objects taking into account the merge
        /// semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABClientServerEventSubscription</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the merged object. Used for the purpose of creating user
        /// friendly exception messages.</param>
        /// <param name="original">The object from which the two other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging change so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have
        /// changes 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property is to be picked whenever 
        /// a user disagrees with, or cannot choose the more appropriate value.</param>
        /// <returns>A merged object. This merged object is created in the 'merged' namespace, 
        /// which itself is derived from the 'local' namespace.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected virtual Tuple<MergeResult, IABClientServerEventSubscription> MergeIABClientServerEventSubscription(string path, IFBModelObject parent, IABClientServerEventSubscription original, IABClientServerEventSubscription incoming, IABClientServerEventSubscription local, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            // A fresh object receives the merge. Its event list is filled only later by queued
            // actions, so it is incomplete when returned.
            IABClientServerEventSubscription merged = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
            MergeResult partialResult;

            partialResult = MergePropertiesForIABClientServerEventSubscription(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            return new Tuple<MergeResult, IABClientServerEventSubscription>(retval, merged);
        }
        
        /// <summary>
        /// Uses a three way merge algorithm to merge the properties of IABClientServerEventSubscription objects taking into account the 
        /// merge semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABClientServerEventSubscription</p>
        /// <p>Merged is an IABClientServerEventSubscription that was derived from the IABClientServerEventSubscription that has this
        /// functions name.</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the 'merged' value. Used for the purpose of 
        /// creating user friendly exception messages.</param>
        /// <param name="original">The object from which the other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging changes so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have changes 
        /// 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="merged">The merged object.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property 
        /// is to be picked whenever a user disagrees with, or cannot choose the more appropriate value.</param>
        protected virtual MergeResult MergePropertiesForIABClientServerEventSubscription(string path, IFBModelObject parent, IABClientServerEventSubscription original, IABClientServerEventSubscription incoming, IABClientServerEventSubscription local, IABClientServerEventSubscription merged, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            MergeResult partialResult = retval;
            
            // Merge the base interface
            partialResult = MergePropertiesForIProviderSpecificInfo(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            {
                var xIsActive = merged.IsActive;
                // IsActive is merged as a simple value through a local variable, because a
                // property cannot be passed by ref.
                partialResult = MergeSimpleProperty(original.IsActive, incoming.IsActive, local.IsActive, ref xIsActive, merged, path + ".IsActive", conflictHandler);
                merged.IsActive = xIsActive;
                UpdateOverallResult(ref retval, partialResult);
            }


            // Subscribed events follow the same deferred scheme as the server's client list. The
            // merge produces paths, and actions on mActions resolve those paths to ISignal objects
            // afterwards.
            var mergedSubscribedEvents = new List<string>();
            // merged.SubscribedEvents is not filled by this call. Only mergedSubscribedEvents
            // receives the merged paths.
            partialResult = MergePathLists(original.SubscribedEvents, incoming.SubscribedEvents, local.SubscribedEvents, mergedSubscribedEvents, merged, conflictHandler, AbstractBindingAPIModelFactory.CreateSignalList, MergeISignal);
            
            foreach (var mergedSubscribedEventsRef in mergedSubscribedEvents)
            {
                mActions.Add(() => {
                    // An event path that does not resolve is reported through mValidationIssues
                    // under "Property 'SubscribedEvent'" and is left out of the list.
                    var resolvedEvent = mObjectsFromPath.Resolve<ISignal>(mergedSubscribedEventsRef, merged, "Property 'SubscribedEvent'", mValidationIssues);
                    if (resolvedEvent != null)
                    {
                        merged.SubscribedEvents.AddElement(resolvedEvent);
                    }
                });
            }
            // Events dropped during later resolution do not change the result returned here.
            UpdateOverallResult(ref retval, partialResult);

            return retval;
        }

        /// <summary>
        /// Creates a new <see cref="IABClientServerEventSubscription"/>. All references are copied to point to the 
        /// new materialization. The 'local' namespace.
        /// </summary>
        /// <param name="obj">The object that is to be cloned.</param>
        /// <returns>A clone of 'obj'.</returns>
        protected IABClientServerEventSubscription CloneIABClientServerEventSubscription(IABClientServerEventSubscription obj)
        {
            // A null input yields null, and no object is created or action queued.
            if (obj == null)
            {
                return null;
            }
            IABClientServerEventSubscription retval = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
            // The clone's IsActive is set at once, but its event list stays empty until the queued
            // actions run.
            CopyPropertiesForIABClientServerEventSubscription(obj, retval);
            return retval;
        }
        
        /// <summary>
        /// Copies all property values from an 'source' object to an 'destination' object. The 'local' namespace. 
        /// Used for the 'cloning' operation.
        /// </summary>
        /// <param name="source">The object whose property values are to be copied.</param>
        /// <param name="dest">The object to which properties are to be copied to.</param>
        protected void CopyPropertiesForIABClientServerEventSubscription(IABClientServerEventSubscription source, IABClientServerEventSubscription dest)
        {
            // Base interface properties and IsActive are copied directly. Only the list of
            // references is deferred.
            CopyPropertiesForIProviderSpecificInfo(source, dest);
            dest.IsActive = source.IsActive;
            // Subscribed events are re-resolved by path through queued actions and are not copied
            // as object references.
            foreach (var sourceElement in source.SubscribedEvents)
            {
                // The path is captured before queueing, so the later action depends on the string
                // rather than on the source element.
                var elementPath = sourceElement.Path;
                mActions.Add(() =>
                {
                    // An event whose path does not resolve is recorded as a validation issue and
                    // is left out of dest.
                    var element = mObjectsFromPath.Resolve<ISignal>(elementPath, dest, "Property 'SubscribedEvent'", mValidationIssues);
                    if (element != null)
                    {
                        dest.SubscribedEvents.AddElement(element);
                    }
                });
            }
        }
        #endregion

        #region IABClientServerPDUSubscription
        /// <summary>
        /// Uses a three way merge algorithm to merge IABClientServerPDUSubscription objects taking into account the merge
        /// semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABClientServerPDUSubscription</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the merged object. Used for the purpose of creating user
        /// friendly exception messages.</param>
        /// <param name="original">The object from which the two other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging change so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have
        /// changes 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property is to be picked whenever 
        /// a user disagrees with, or cannot choose the more appropriate value.</param>
        /// <returns>A merged object. This merged object is created in the 'merged' namespace, 
        /// which itself is derived from the 'local' namespace.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected virtual Tuple<MergeResult, IABClientServerPDUSubscription> MergeIABClientServerPDUSubscription(string path, IFBModelObject parent, IABClientServerPDUSubscription original, IABClientServerPDUSubscription incoming, IABClientServerPDUSubscription local, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            // A fresh object receives the merge. Its PDU list is filled only later by queued
            // actions, so it is incomplete when returned.
            IABClientServerPDUSubscription merged = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
            MergeResult partialResult;

            partialResult = MergePropertiesForIABClientServerPDUSubscription(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            return new Tuple<MergeResult, IABClientServerPDUSubscription>(retval, merged);
        }
        
        /// <summary>
        /// Uses a three way merge algorithm to merge the properties of IABClientServerPDUSubscription objects taking into account the 
        /// merge semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABClientServerPDUSubscription</p>
        /// <p>Merged is an IABClientServerPDUSubscription that was derived from the IABClientServerPDUSubscription that has this
        /// functions name.</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the 'merged' value. Used for the purpose of 
        /// creating user friendly exception messages.</param>
        /// <param name="original">The object from which the other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging changes so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have changes 
        /// 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="merged">The merged object.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property 
        /// is to be picked whenever a user disagrees with, or cannot choose the more appropriate value.</param>
        protected virtual MergeResult MergePropertiesForIABClientServerPDUSubscription(string path, IFBModelObject parent, IABClientServerPDUSubscription original, IABClientServerPDUSubscription incoming, IABClientServerPDUSubscription local, IABClientServerPDUSubscription merged, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            MergeResult partialResult = retval;
            
            // Merge the base interface
            partialResult = MergePropertiesForIProviderSpecificInfo(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            {
                var xIsActive = merged.IsActive;
                // IsActive is merged as a simple value through a local variable, because a
                // property cannot be passed by ref.
                partialResult = MergeSimpleProperty(original.IsActive, incoming.IsActive, local.IsActive, ref xIsActive, merged, path + ".IsActive", conflictHandler);
                merged.IsActive = xIsActive;
                UpdateOverallResult(ref retval, partialResult);
            }


            // Subscribed PDUs are also merged as paths and are resolved to IPDU objects only when
            // the queued actions run.
            var mergedSubscribedPDUs = new List<string>();
            // merged.SubscribedPDUs stays untouched here. The merged paths land in
            // mergedSubscribedPDUs.
            partialResult = MergePathLists(original.SubscribedPDUs, incoming.SubscribedPDUs, local.SubscribedPDUs, mergedSubscribedPDUs, merged, conflictHandler, AbstractBindingAPIModelFactory.CreatePDUList, MergeIPDU);
            
            foreach (var mergedSubscribedPDUsRef in mergedSubscribedPDUs)
            {
                mActions.Add(() => {
                    // A PDU path that cannot be resolved is recorded in mValidationIssues under
                    // "Property 'SubscribedPDU'" and skipped, so it is never added as a null
                    // entry.
                    var resolvedPDU = mObjectsFromPath.Resolve<IPDU>(mergedSubscribedPDUsRef, merged, "Property 'SubscribedPDU'", mValidationIssues);
                    if (resolvedPDU != null)
                    {
                        merged.SubscribedPDUs.AddElement(resolvedPDU);
                    }
                });
            }
            // Later resolution failures are not reflected in this result.
            UpdateOverallResult(ref retval, partialResult);

            return retval;
        }

        /// <summary>
        /// Creates a new <see cref="IABClientServerPDUSubscription"/>. All references are copied to point to the 
        /// new materialization. The 'local' namespace.
        /// </summary>
        /// <param name="obj">The object that is to be cloned.</param>
        /// <returns>A clone of 'obj'.</returns>
        protected IABClientServerPDUSubscription CloneIABClientServerPDUSubscription(IABClientServerPDUSubscription obj)
        {
            // A null input yields null, and no object is created or action queued.
            if (obj == null)
            {
                return null;
            }
            IABClientServerPDUSubscription retval = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
            // The clone's IsActive is set at once, but its PDU list stays empty until the queued
            // actions run.
            CopyPropertiesForIABClientServerPDUSubscription(obj, retval);
            return retval;
        }
        
        /// <summary>
        /// Copies all property values from an 'source' object to an 'destination' object. The 'local' namespace. 
        /// Used for the 'cloning' operation.
        /// </summary>
        /// <param name="source">The object whose property values are to be copied.</param>
        /// <param name="dest">The object to which properties are to be copied to.</param>
        protected void CopyPropertiesForIABClientServerPDUSubscription(IABClientServerPDUSubscription source, IABClientServerPDUSubscription dest)
        {
            // Base interface properties and IsActive are copied directly. Only the list of
            // references is deferred.
            CopyPropertiesForIProviderSpecificInfo(source, dest);
            dest.IsActive = source.IsActive;
            // Subscribed PDUs are re-resolved by path through queued actions and are not copied as
            // object references.
            foreach (var sourceElement in source.SubscribedPDUs)
            {
                // The path is captured before queueing, so the later action depends on the string
                // rather than on the source element.
                var elementPath = sourceElement.Path;
                mActions.Add(() =>
                {
                    // A PDU whose path does not resolve is recorded as a validation issue and is
                    // left out of dest.
                    var element = mObjectsFromPath.Resolve<IPDU>(elementPath, dest, "Property 'SubscribedPDU'", mValidationIssues);
                    if (element != null)
                    {
                        dest.SubscribedPDUs.AddElement(element);
                    }
                });
            }
        }
        #endregion

        #region IABFepProperties
        /// <summary>
        /// Uses a three way merge algorithm to merge IABFepProperties objects taking into account the merge
        /// semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABFepProperties</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the merged object. Used for the purpose of creating user
        /// friendly exception messages.</param>
        /// <param name="original">The object from which the two other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging change so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have
        /// changes 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property is to be picked whenever 
        /// a user disagrees with, or cannot choose the more appropriate value.</param>
        /// <returns>A merged object. This merged object is created in the 'merged' namespace, 
        /// which itself is derived from the 'local' namespace.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected virtual Tuple<MergeResult, IABFepProperties> MergeIABFepProperties(string path, IFBModelObject parent, IABFepProperties original, IABFepProperties incoming, IABFepProperties local, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            // A fresh object receives the merge, and all of its shown properties are set directly
            // during the merge.
            IABFepProperties merged = AbstractBindingAPIModelFactory.CreateABFepProperties();
            MergeResult partialResult;

            partialResult = MergePropertiesForIABFepProperties(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            return new Tuple<MergeResult, IABFepProperties>(retval, merged);
        }
        
        /// <summary>
        /// Uses a three way merge algorithm to merge the properties of IABFepProperties objects taking into account the 
        /// merge semantics specified in the 'SDL' file.
        /// </summary>
        /// <remarks>
        /// <p>IABFepProperties</p>
        /// <p>Merged is an IABFepProperties that was derived from the IABFepProperties that has this
        /// functions name.</p>
        /// </remarks>
        /// <param name="path">The path that was used to arrive at the 'local' or the 'incoming' object, whichever exists.</param>
        /// <param name="parent">An object that will be the parent of the 'merged' value. Used for the purpose of 
        /// creating user friendly exception messages.</param>
        /// <param name="original">The object from which the other objects have branched out.</param>
        /// <param name="incoming">The object that is the result of merging changes so far.</param>
        /// <param name="local">The user visible ('my') object. This object is not guarateed to have changes 
        /// 'merged into it'. It is intended to serve as a reference only.</param>
        /// <param name="merged">The merged object.</param>
        /// <param name="conflictHandler">An object that determines which new value of a property 
        /// is to be picked whenever a user disagrees with, or cannot choose the more appropriate value.</param>
        protected virtual MergeResult MergePropertiesForIABFepProperties(string path, IFBModelObject parent, IABFepProperties original, IABFepProperties incoming, IABFepProperties local, IABFepProperties merged, IConflictHandler conflictHandler)
        {
            MergeResult retval = MergeResult.NoChanges;
            MergeResult partialResult = retval;
            
            // Merge the base interface
            partialResult = MergePropertiesForIProviderSpecificInfo(path, parent, original, incoming, local, merged, conflictHandler);
            UpdateOverallResult(ref retval, partialResult);
            {
                var xNoAddress = merged.NoAddress;
                // NoAddress is merged as a simple value through a local variable, identified by
                // path + ".NoAddress".
                partialResult = MergeSimpleProperty(original.NoAddress, incoming.NoAddress, local.NoAddress, ref xNoAddress, merged, path + ".NoAddress", conflictHandler);
                merged.NoAddress = xNoAddress;
                UpdateOverallResult(ref retval, partialResult);
            }

            return retval;
        }

        /// <summary>
        /// Creates a new <see cref="IABFepProperties"/>. All references are copied to point to the 
        /// new materialization. The 'local' namespace.
        /// </summary>
        /// <param name="obj">The object that is to be cloned.</param>
        /// <returns>A clone of 'obj'.</returns>
        protected IABFepProperties CloneIABFepProperties(IABFepProperties obj)
        {
            // A null input yields null, and no object is created.
            if (obj == null)
            {
                return null;
            }
            IABFepProperties retval = AbstractBindingAPIModelFactory.CreateABFepProperties();
            CopyPropertiesForIABFepProperties(obj, retval);
            return retval;
        }
        
        /// <summary>
        /// Copies all property values from an 'source' object to an 'destination' object. The 'local' namespace. 
        /// Used for the 'cloning' operation.
        /// </summary>
        /// <param name="source">The object whose property values are to be copied.</param>
        /// <param name="dest">The object to which properties are to be copied to.</param>
        protected void CopyPropertiesForIABFepProperties(IABFepProperties source, IABFepProperties dest)
        {
            // Base interface properties are copied first, and NoAddress is then assigned directly.
            CopyPropertiesForIProviderSpecificInfo(source, dest);
            dest.NoAddress = source.NoAddress;
        }
        #endregion
    }

}
