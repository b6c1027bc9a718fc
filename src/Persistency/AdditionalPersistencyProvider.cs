/*
 * Reads and writes the XML for five provider-specific model types: an abstract binding, three
 * kinds of subscription and FEP properties. On load, LoadAdditionalInfoFromFile creates a model
 * object for a known element name. A Parse overload then runs per-property delegates from a table
 * that CreateLoadPropertyActions builds. References to other objects are queued on the caller's
 * action list and resolved later by path. On save, StoreAdditionalInfoToFile calls Visit overloads
 * that each write one element, its attributes and any reference lists. InitializeForLoad must run
 * before any load, and validation issues collect in one shared list that each load or store call
 * hands out and clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Vector.CANoe.FunctionBus.AbstractBindingApi.Merging;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;

namespace Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency
{
  /// <summary>
  /// One shared instance serves every caller. A second InitializeForLoad replaces the part, lists
  /// and maps that later Parse calls and any still-queued reference actions read.
  /// </summary>
  public class AdditionalPersistencyProvider: IAdditionalPersistencyProvider
  {
    /// <summary>
    /// Path-to-object lookup that the deferred reference actions search. InitializeForLoad replaces
    /// it with the caller's map, which must really be a MultiDictionary&lt;string, object&gt;, or
    /// the cast there throws InvalidCastException.
    /// </summary>
    private MultiDictionary<string, object> objectFromPath = new MultiDictionary<string, object>();
    /// <summary>
    /// Reverse map, from object to path, supplied together with objectFromPath in
    /// InitializeForLoad.
    /// </summary>
    private Dictionary<object, string> pathFromObject = new Dictionary<object, string>();
    /// <summary>
    /// Library part stamped onto every parsed node's Part property; set by both InitializeForLoad
    /// and InitializeForSave.
    /// </summary>
    private ILibraryPart part;
    /// <summary>
    /// Caller-owned list: the reference-list delegates append resolution work here instead of
    /// resolving at once, so references take effect only when the list's owner runs it.
    /// </summary>
    private List<Action> actions;
    private List<Action> laterActions;
    /// <summary>
    /// Collects issues from parse and visit steps. Lambdas read this field, not a copy, so an issue
    /// is added to whichever list the field holds at the moment the lambda runs.
    /// </summary>
    private List<IValidationIssue> issues = new List<IValidationIssue>();
    private static AdditionalPersistencyProvider sInstance;
    /// <summary>
    /// The private constructor makes Instance the only way to obtain an object.
    /// </summary>
    private AdditionalPersistencyProvider() {}

    public static IAdditionalPersistencyProvider Instance
    {
      get
      {
        // Created on first read; every later read returns the same object, so state set by one
        // caller stays visible to the next.
        if (sInstance == null) { sInstance = new AdditionalPersistencyProvider(); }
        return sInstance;
      }
    }

    /// <summary>
    /// Prepares a load. It must be called before LoadAdditionalInfoFromFile or any Parse overload,
    /// because those index the delegate table, which stays empty until CreateLoadPropertyActions
    /// has run.
    /// </summary>
    public void InitializeForLoad(ILibraryPart part, List<Action> actions, List<Action> laterActions, object objectFromPath,
      Dictionary<object, string> pathFromObject)
    {
      this.part = part;
      this.actions = actions;
      this.laterActions = laterActions;
      this.objectFromPath = (MultiDictionary<string, object>)objectFromPath;
      this.pathFromObject = pathFromObject;
      // A fresh list, so issues handed out by earlier calls are not reported a second time.
      this.issues = new List<IValidationIssue>();
      // After Clear, every ContainsKey test in CreateLoadPropertyActions fails, so each call
      // builds a fresh set of inner dictionaries and delegates.
      this.loadPropertyActions.Clear();
      CreateLoadPropertyActions();
    }

    /// <summary>
    /// Saving needs only the part; the action lists and path maps are left as the last load set
    /// them.
    /// </summary>
    public void InitializeForSave(ILibraryPart part)
    {
      this.part = part;
    }

    /// <summary>
    /// The five interfaces this provider reads and writes, matching the five element names in
    /// LoadAdditionalInfoFromFile and the five type tests in StoreAdditionalInfoToFile.
    /// </summary>
    public Type[] Types
    {
      get
      {
        return new Type[] { typeof(IAbstractBinding), typeof(IABServerEventOrPduSubscription), typeof(IABClientServerEventSubscription), typeof(IABClientServerPDUSubscription), typeof(IABFepProperties) };
      }
    }

    /// <summary>
    /// Create access to a list of actions serializing additional info
    /// </summary>
    public object GetParseActions()
    {
      // Returns the live table, not a copy. The outer key is an interface name such as
      // "IAbstractBinding" and the inner key is a property name such as "Delay". It is empty until
      // InitializeForLoad runs.
      return this.loadPropertyActions;
    }

    /// <summary>
    /// Picks a factory by exact element name, for example &lt;ABFepProperties NoAddress="true"/&gt;
    /// gives CreateABFepProperties and then NoAddress = true. An element with any other name leaves
    /// node null. The method still returns Success and adds no issue for it.
    /// </summary>
    public Vector.CANoe.FunctionBus.FunctionBusLibraryResult LoadAdditionalInfoFromFile(out IProviderSpecificInfo node,
      XElement element, out List<IValidationIssue> issues)
    {
      node = null;
      if (element.Name == "AbstractBinding")
      {
        IAbstractBinding abstractBinding = AbstractBindingAPIModelFactory.CreateAbstractBinding();
        Parse(abstractBinding, element);
        node = abstractBinding;
      }
      if (element.Name == "ABServerEventOrPduSubscription")
      {
        IABServerEventOrPduSubscription serverSubscription = AbstractBindingAPIModelFactory.CreateABServerEventOrPduSubscription();
        Parse(serverSubscription, element);
        node = serverSubscription;
      }
      if (element.Name == "ABClientServerEventSubscription")
      {
        IABClientServerEventSubscription eventSubscription = AbstractBindingAPIModelFactory.CreateABClientServerEventSubscription();
        Parse(eventSubscription, element);
        node = eventSubscription;
      }
      if (element.Name == "ABClientServerPDUSubscription")
      {
        IABClientServerPDUSubscription pduSubscription = AbstractBindingAPIModelFactory.CreateABClientServerPDUSubscription();
        Parse(pduSubscription, element);
        node = pduSubscription;
      }
      if (element.Name == "ABFepProperties")
      {
        IABFepProperties fepProperties = AbstractBindingAPIModelFactory.CreateABFepProperties();
        Parse(fepProperties, element);
        node = fepProperties;
      }
      // The caller gets a copy, and the shared list is then emptied. Reference actions queued
      // during Parse run later, so any issue they raise lands in the shared list after this clear.
      issues = new List<IValidationIssue>(this.issues);
      this.issues.Clear();
      // Always Success; every problem found is reported only through the issues out parameter.
      return FunctionBusLibraryResult.Success;
    }

    /// <summary>
    /// Delegate table keyed by interface name, then by property name. Every delegate first checks
    /// that the node has the expected type, then reads one attribute or one child reference list
    /// into it.
    /// </summary>
    private Dictionary<string, Dictionary<string, System.Action<XElement, IFBModelObject>>> loadPropertyActions = new Dictionary<string, Dictionary<string, System.Action<XElement, IFBModelObject>>>();

    /// <summary>
    /// Each delegate added here reports a WrongElementForPath error when the node passed in is not
    /// of its interface type.
    /// </summary>
    private void CreateLoadPropertyActions()
    {
      if(!loadPropertyActions.ContainsKey("IAbstractBinding"))
      {
        loadPropertyActions["IAbstractBinding"] = new Dictionary<string, System.Action<XElement, IFBModelObject>>();
      }
      // The Binding delegate only performs the type check and sets no property.
      System.Action<XElement, IFBModelObject> action_IAbstractBinding__Binding = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IAbstractBinding;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IAbstractBinding",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
        }
        return;
      };
      loadPropertyActions["IAbstractBinding"]["Binding"] = action_IAbstractBinding__Binding;
      System.Action<XElement, IFBModelObject> action_IAbstractBinding__Name = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IAbstractBinding;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IAbstractBinding",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        // The middle argument is the default text handed to ParseAttribute: null for Name, Delay
        // and UsePDUMapping, "true" for IsActive and "false" for NoAddress.
        node.Name = element.ParseAttribute<System.String>("Name", null, issues);
        return;
      };
      loadPropertyActions["IAbstractBinding"]["Name"] = action_IAbstractBinding__Name;
      System.Action<XElement, IFBModelObject> action_IAbstractBinding__Delay = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IAbstractBinding;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IAbstractBinding",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        // Delay is read as a 64-bit unsigned integer, the same type that Visit writes back.
        node.Delay = element.ParseAttribute<System.UInt64>("Delay", null, issues);
        return;
      };
      loadPropertyActions["IAbstractBinding"]["Delay"] = action_IAbstractBinding__Delay;
      System.Action<XElement, IFBModelObject> action_IAbstractBinding__UsePDUMapping = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IAbstractBinding;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IAbstractBinding",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        node.UsePDUMapping = element.ParseAttribute<System.Boolean>("UsePDUMapping", null, issues);
        return;
      };
      loadPropertyActions["IAbstractBinding"]["UsePDUMapping"] = action_IAbstractBinding__UsePDUMapping;
      if(!loadPropertyActions.ContainsKey("IABServerEventOrPduSubscription"))
      {
        loadPropertyActions["IABServerEventOrPduSubscription"] = new Dictionary<string, System.Action<XElement, IFBModelObject>>();
      }
      System.Action<XElement, IFBModelObject> action_IABServerEventOrPduSubscription__IsActive = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IABServerEventOrPduSubscription;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IABServerEventOrPduSubscription",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        // The default of "true" applies to each of the three subscription types.
        node.IsActive = element.ParseAttribute<System.Boolean>("IsActive", "true", issues);
        return;
      };
      loadPropertyActions["IABServerEventOrPduSubscription"]["IsActive"] = action_IABServerEventOrPduSubscription__IsActive;
      System.Action<XElement, IFBModelObject> action_IABServerEventOrPduSubscription__StaticallySubscribedClients = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IABServerEventOrPduSubscription;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IABServerEventOrPduSubscription",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        // Element returns null when the list wrapper is absent. In that case no reference is
        // queued and the node's collection keeps its current contents.
        XElement propertyListParentElement = element.Element("StaticallySubscribedClients");
        issues.AddRange(propertyListParentElement.YieldIssuesForUnknownTags(node, "StaticallySubscribedClient"));
        if(propertyListParentElement != null)
        {
          var propertyList = node.StaticallySubscribedClients;
          // Only children named StaticallySubscribedClient are read; the call above reports any
          // other tag names.
          foreach(XElement propertyElement in propertyListParentElement.Elements("StaticallySubscribedClient"))
          {
            // Each loop pass declares its own path and flag variables, so every queued delegate
            // captures the values of its own child element.
            var staticallySubscribedClientPropertyPath = propertyElement.ParseAttribute<string>("FunctionalEndPoint", issues);

            issues.AddRange(propertyElement.YieldIssuesForUnknownAttributes(propertyList, "FunctionalEndPoint"));
            // Guards against adding the same reference twice if the queued action runs more than
            // once. It stays false while Resolve returns null, so a later run can still add the
            // reference.
            bool staticallySubscribedClientPropertyAdded = false;
            // Resolution is deferred: the path may name an object not yet loaded, so the lookup
            // runs later from the shared action list, after all objects are registered in
            // objectFromPath. The action list is read when this delegate runs, so the list passed
            // to the most recent InitializeForLoad receives the deferred work.
            this.actions.Add(delegate ()
            {
              // The context text passed to Resolve labels any issue it raises for this reference.
              var staticallySubscribedClient_PropertyObject = objectFromPath.Resolve<IFunctionalEndPoint>(staticallySubscribedClientPropertyPath, node, "Property 'StaticallySubscribedClient'", issues);
              if(staticallySubscribedClient_PropertyObject != null && !staticallySubscribedClientPropertyAdded)
              {
                // propertyList is the collection captured at parse time, so the reference goes
                // into that node's list even though it is added later.
                propertyList.AddElement(staticallySubscribedClient_PropertyObject);
                staticallySubscribedClientPropertyAdded = true;
              }
              return;
            });
          }
        }
        return;
      };
      loadPropertyActions["IABServerEventOrPduSubscription"]["StaticallySubscribedClients"] = action_IABServerEventOrPduSubscription__StaticallySubscribedClients;
      if(!loadPropertyActions.ContainsKey("IABClientServerEventSubscription"))
      {
        loadPropertyActions["IABClientServerEventSubscription"] = new Dictionary<string, System.Action<XElement, IFBModelObject>>();
      }
      System.Action<XElement, IFBModelObject> action_IABClientServerEventSubscription__IsActive = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IABClientServerEventSubscription;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IABClientServerEventSubscription",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        node.IsActive = element.ParseAttribute<System.Boolean>("IsActive", "true", issues);
        return;
      };
      loadPropertyActions["IABClientServerEventSubscription"]["IsActive"] = action_IABClientServerEventSubscription__IsActive;
      System.Action<XElement, IFBModelObject> action_IABClientServerEventSubscription__SubscribedEvents = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IABClientServerEventSubscription;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IABClientServerEventSubscription",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        // Same pattern as StaticallySubscribedClients: each SubscribedEvent child queues a lookup
        // of its Signal path as an ISignal.
        XElement propertyListParentElement = element.Element("SubscribedEvents");
        issues.AddRange(propertyListParentElement.YieldIssuesForUnknownTags(node, "SubscribedEvent"));
        if(propertyListParentElement != null)
        {
          var propertyList = node.SubscribedEvents;
          foreach(XElement propertyElement in propertyListParentElement.Elements("SubscribedEvent"))
          {
            var subscribedEventPropertyPath = propertyElement.ParseAttribute<string>("Signal", issues);

            issues.AddRange(propertyElement.YieldIssuesForUnknownAttributes(propertyList, "Signal"));
            bool subscribedEventPropertyAdded = false;
            this.actions.Add(delegate ()
            {
              var subscribedEvent_PropertyObject = objectFromPath.Resolve<ISignal>(subscribedEventPropertyPath, node, "Property 'SubscribedEvent'", issues);
              if(subscribedEvent_PropertyObject != null && !subscribedEventPropertyAdded)
              {
                propertyList.AddElement(subscribedEvent_PropertyObject);
                subscribedEventPropertyAdded = true;
              }
              return;
            });
          }
        }
        return;
      };
      loadPropertyActions["IABClientServerEventSubscription"]["SubscribedEvents"] = action_IABClientServerEventSubscription__SubscribedEvents;
      if(!loadPropertyActions.ContainsKey("IABClientServerPDUSubscription"))
      {
        loadPropertyActions["IABClientServerPDUSubscription"] = new Dictionary<string, System.Action<XElement, IFBModelObject>>();
      }
      System.Action<XElement, IFBModelObject> action_IABClientServerPDUSubscription__IsActive = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IABClientServerPDUSubscription;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IABClientServerPDUSubscription",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        node.IsActive = element.ParseAttribute<System.Boolean>("IsActive", "true", issues);
        return;
      };
      loadPropertyActions["IABClientServerPDUSubscription"]["IsActive"] = action_IABClientServerPDUSubscription__IsActive;
      System.Action<XElement, IFBModelObject> action_IABClientServerPDUSubscription__SubscribedPDUs = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IABClientServerPDUSubscription;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IABClientServerPDUSubscription",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        // Same pattern again: each SubscribedPDU child queues a lookup of its PDU path as an IPDU.
        XElement propertyListParentElement = element.Element("SubscribedPDUs");
        issues.AddRange(propertyListParentElement.YieldIssuesForUnknownTags(node, "SubscribedPDU"));
        if(propertyListParentElement != null)
        {
          var propertyList = node.SubscribedPDUs;
          foreach(XElement propertyElement in propertyListParentElement.Elements("SubscribedPDU"))
          {
            var subscribedPDUPropertyPath = propertyElement.ParseAttribute<string>("PDU", issues);

            issues.AddRange(propertyElement.YieldIssuesForUnknownAttributes(propertyList, "PDU"));
            bool subscribedPDUPropertyAdded = false;
            this.actions.Add(delegate ()
            {
              var subscribedPDU_PropertyObject = objectFromPath.Resolve<IPDU>(subscribedPDUPropertyPath, node, "Property 'SubscribedPDU'", issues);
              if(subscribedPDU_PropertyObject != null && !subscribedPDUPropertyAdded)
              {
                propertyList.AddElement(subscribedPDU_PropertyObject);
                subscribedPDUPropertyAdded = true;
              }
              return;
            });
          }
        }
        return;
      };
      loadPropertyActions["IABClientServerPDUSubscription"]["SubscribedPDUs"] = action_IABClientServerPDUSubscription__SubscribedPDUs;
      if(!loadPropertyActions.ContainsKey("IABFepProperties"))
      {
        loadPropertyActions["IABFepProperties"] = new Dictionary<string, System.Action<XElement, IFBModelObject>>();
      }
      System.Action<XElement, IFBModelObject> action_IABFepProperties__NoAddress = delegate (XElement element, IFBModelObject nodeObject)
      {
        var node = nodeObject as IABFepProperties;
        if(node == null)
        {
          issues.Add(new Vector.CANoe.FunctionBus.Persistency.ValidationIssue()
          {
            Severity = SeverityLevel.Error,
            Type = IssueType.WrongElementForPath,
            Description = $"Element is not of correct type for its path, expected IABFepProperties",
            AffectedElements = new List<IFBModelObject>() { nodeObject }
          });
          return;
        }
        // A missing NoAddress is parsed with the default "false".
        node.NoAddress = element.ParseAttribute<System.Boolean>("NoAddress", "false", issues);
        return;
      };
      loadPropertyActions["IABFepProperties"]["NoAddress"] = action_IABFepProperties__NoAddress;
    }

    /// <summary>
    /// Stamps the provider type and part, runs the four delegates in a fixed order, then checks
    /// attribute names against a known set. For example, Name="B1" Delay="5" UsePDUMapping="false"
    /// Foo="x" sets B1, 5 and false, and Foo goes to the unknown-attribute check.
    /// </summary>
    public void Parse(IAbstractBinding node, XElement element)
    {
      node.ProviderType = ProviderType;
      node.Part = this.part;
      loadPropertyActions["IAbstractBinding"]["Binding"](element, node);
      loadPropertyActions["IAbstractBinding"]["Name"](element, node);
      loadPropertyActions["IAbstractBinding"]["Delay"](element, node);
      loadPropertyActions["IAbstractBinding"]["UsePDUMapping"](element, node);
      // Provider and Creator are listed because Visit(IProviderSpecificInfo) writes them; they are
      // accepted here but not read, and ProviderType comes from this provider instead.
      var attributeNamesToBeChecked = new string[] { "Name", "Delay", "UsePDUMapping", "Provider", "Creator" };
      issues.AddRange(element.YieldIssuesForUnknownAttributes(node, attributeNamesToBeChecked));
    }

    /// <summary>
    /// Sets IsActive and queues the client references. Only the StaticallySubscribedClients wrapper
    /// is accepted as a child tag.
    /// </summary>
    public void Parse(IABServerEventOrPduSubscription node, XElement element)
    {
      node.ProviderType = ProviderType;
      node.Part = this.part;
      loadPropertyActions["IABServerEventOrPduSubscription"]["IsActive"](element, node);
      loadPropertyActions["IABServerEventOrPduSubscription"]["StaticallySubscribedClients"](element, node);
      var attributeNamesToBeChecked = new string[] { "IsActive", "Provider", "Creator" };
      issues.AddRange(element.YieldIssuesForUnknownAttributes(node, attributeNamesToBeChecked));
      var tagNamesToBeChecked = new string[] { "StaticallySubscribedClients" };
      issues.AddRange(element.YieldIssuesForUnknownTags(node, tagNamesToBeChecked));
    }

    /// <summary>
    /// Sets IsActive and queues the event references; SubscribedEvents is the only child tag
    /// accepted.
    /// </summary>
    public void Parse(IABClientServerEventSubscription node, XElement element)
    {
      node.ProviderType = ProviderType;
      node.Part = this.part;
      loadPropertyActions["IABClientServerEventSubscription"]["IsActive"](element, node);
      loadPropertyActions["IABClientServerEventSubscription"]["SubscribedEvents"](element, node);
      var attributeNamesToBeChecked = new string[] { "IsActive", "Provider", "Creator" };
      issues.AddRange(element.YieldIssuesForUnknownAttributes(node, attributeNamesToBeChecked));
      var tagNamesToBeChecked = new string[] { "SubscribedEvents" };
      issues.AddRange(element.YieldIssuesForUnknownTags(node, tagNamesToBeChecked));
    }

    /// <summary>
    /// Sets IsActive and queues the PDU references; SubscribedPDUs is the only child tag accepted.
    /// </summary>
    public void Parse(IABClientServerPDUSubscription node, XElement element)
    {
      node.ProviderType = ProviderType;
      node.Part = this.part;
      loadPropertyActions["IABClientServerPDUSubscription"]["IsActive"](element, node);
      loadPropertyActions["IABClientServerPDUSubscription"]["SubscribedPDUs"](element, node);
      var attributeNamesToBeChecked = new string[] { "IsActive", "Provider", "Creator" };
      issues.AddRange(element.YieldIssuesForUnknownAttributes(node, attributeNamesToBeChecked));
      var tagNamesToBeChecked = new string[] { "SubscribedPDUs" };
      issues.AddRange(element.YieldIssuesForUnknownTags(node, tagNamesToBeChecked));
    }

    /// <summary>
    /// FEP properties have no reference list, so only attribute names are checked and no tag check
    /// is made.
    /// </summary>
    public void Parse(IABFepProperties node, XElement element)
    {
      node.ProviderType = ProviderType;
      node.Part = this.part;
      loadPropertyActions["IABFepProperties"]["NoAddress"](element, node);
      var attributeNamesToBeChecked = new string[] { "NoAddress", "Provider", "Creator" };
      issues.AddRange(element.YieldIssuesForUnknownAttributes(node, attributeNamesToBeChecked));
    }

    /// <summary>
    /// Reads Name and Comment and draws a new Id from IdGenerator on every call, so loading the
    /// same element twice gives two different ids.
    /// </summary>
    private void LoadFunctionBusObjectProperties(IFunctionBusObject node, XElement element)
    {
      node.Name = element.ParseAttribute<System.String>("Name", issues);
      node.Comment = element.ParseAttribute<System.String>("Comment", issues);


      node.Id = Vector.CANoe.FunctionBus.ApiImpl.IdGenerator.GetNextId();
    }

    /// <summary>
    /// The type tests do not exclude one another. An object that implements several of these
    /// interfaces gets one element per matching interface, written in the order of the tests.
    /// </summary>
    public Vector.CANoe.FunctionBus.FunctionBusLibraryResult StoreAdditionalInfoToFile(IProviderSpecificInfo node, XmlWriter xmlWriter,
      out List<IValidationIssue> issues)
    {
      if(node is IAbstractBinding)
      {
        Visit(node as IAbstractBinding, xmlWriter);

      }
      if(node is IABServerEventOrPduSubscription)
      {
        Visit(node as IABServerEventOrPduSubscription, xmlWriter);

      }
      if(node is IABClientServerEventSubscription)
      {
        Visit(node as IABClientServerEventSubscription, xmlWriter);

      }
      if(node is IABClientServerPDUSubscription)
      {
        Visit(node as IABClientServerPDUSubscription, xmlWriter);

      }
      if(node is IABFepProperties)
      {
        Visit(node as IABFepProperties, xmlWriter);
      }
      // Same copy-then-clear hand-off as on load; the method returns Success even when issues were
      // added.
      issues = new List<IValidationIssue>(this.issues);
      this.issues.Clear();

      return FunctionBusLibraryResult.Success;
    }

    /// <summary>
    /// Points the shared issue list at the caller's list, or at a new list when given null. The
    /// phase then picks the visitor: PreflightCheck gives RemoveInvalidObjectsVisitor,
    /// ExplicitReferenceResets gives ResetReferencesVisitor, and any other phase gives
    /// SimpleVisitor.
    /// </summary>
    public IAdditionalInfoVisitor CreateVisitor(ILibraryVisitor visitor, Vector.CANoe.FunctionBus.Persistency.VisitPhase phase,
      List<IValidationIssue> issues)
    {
      this.issues = issues ?? new List<IValidationIssue>();
      if(phase == Vector.CANoe.FunctionBus.Persistency.VisitPhase.PreflightCheck)
      {
        return new RemoveInvalidObjectsVisitor(visitor, issues);
      }
      if(phase == Vector.CANoe.FunctionBus.Persistency.VisitPhase.ExplicitReferenceResets)
      {
        return new ResetReferencesVisitor(visitor);
      }
      return new SimpleVisitor(visitor, phase, issues);
    }

    /// <summary>
    /// Name is written only when it is neither null nor empty, while Delay and UsePDUMapping are
    /// always written. For Name "" and Delay 0, the element carries Delay="0" but no Name
    /// attribute.
    /// </summary>
    public void Visit(IAbstractBinding node, XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("AbstractBinding");
      {
        System.String nameValue = node.Name;
        if(nameValue != null && nameValue != "")
          xmlWriter.WriteAttributeString("Name", nameValue.ToInvariantString());
      }
      xmlWriter.WriteAttributeString("Delay", node.Delay.ToInvariantString());
      xmlWriter.WriteAttributeString("UsePDUMapping", node.UsePDUMapping.ToInvariantString());

      // XmlWriter accepts attributes only before any child content, so Provider and Creator must
      // be written before the reference list below, or it throws InvalidOperationException.
      Visit((IProviderSpecificInfo)node, xmlWriter);

      xmlWriter.WriteEndElement();
    }

    public void Visit(IABServerEventOrPduSubscription node, XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("ABServerEventOrPduSubscription");
      xmlWriter.WriteAttributeString("IsActive", node.IsActive.ToInvariantString());

      Visit((IProviderSpecificInfo)node, xmlWriter);

      var staticallySubscribedClientsCollection = node.StaticallySubscribedClients;
      // An empty collection writes no wrapper element at all. On load, a missing wrapper queues no
      // references, so an empty list and an absent list read back the same.
      if(staticallySubscribedClientsCollection.Any())
      {
        xmlWriter.WriteStartElement("StaticallySubscribedClients");
        foreach(IFunctionalEndPoint element in staticallySubscribedClientsCollection)
        {
          // Null entries are skipped without an issue, while entries without a path are dropped
          // and reported as an InternalError.
          if(element != null)
          {
            if(!string.IsNullOrWhiteSpace(element.Path))
            {
              xmlWriter.WriteStartElement("StaticallySubscribedClient");
              // This path is the key that the queued Resolve call looks up in objectFromPath on
              // load.
              xmlWriter.WriteAttributeString("FunctionalEndPoint", element.Path);

              xmlWriter.WriteEndElement();
            }
            else
            {
              issues.Add(new ValidationIssue
              {
                Severity = SeverityLevel.Error,
                Type = IssueType.InternalError,
                Description = $"{node.ObjectName()}: A cross reference cannot be persisted, because the target object does not have a path. Information is irrevocably lost.",
                AffectedElements = new List<IFBModelObject> { element, node }
              });
            }
          }
        }
        xmlWriter.WriteEndElement();
      }


      xmlWriter.WriteEndElement();
    }

    public void Visit(IABClientServerEventSubscription node, XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("ABClientServerEventSubscription");
      xmlWriter.WriteAttributeString("IsActive", node.IsActive.ToInvariantString());

      Visit((IProviderSpecificInfo)node, xmlWriter);

      var subscribedEventsCollection = node.SubscribedEvents;
      // Same rules as the client list: no wrapper when empty, nulls skipped, and entries without a
      // path reported and dropped.
      if(subscribedEventsCollection.Any())
      {
        xmlWriter.WriteStartElement("SubscribedEvents");
        foreach(ISignal element in subscribedEventsCollection)
        {
          if(element != null)
          {
            if(!string.IsNullOrWhiteSpace(element.Path))
            {
              xmlWriter.WriteStartElement("SubscribedEvent");
              xmlWriter.WriteAttributeString("Signal", element.Path);

              xmlWriter.WriteEndElement();
            }
            else
            {
              issues.Add(new ValidationIssue
              {
                Severity = SeverityLevel.Error,
                Type = IssueType.InternalError,
                Description = $"{node.ObjectName()}: A cross reference cannot be persisted, because the target object does not have a path. Information is irrevocably lost.",
                AffectedElements = new List<IFBModelObject> { element, node }
              });
            }
          }
        }
        xmlWriter.WriteEndElement();
      }


      xmlWriter.WriteEndElement();
    }

    public void Visit(IABClientServerPDUSubscription node, XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("ABClientServerPDUSubscription");
      xmlWriter.WriteAttributeString("IsActive", node.IsActive.ToInvariantString());

      Visit((IProviderSpecificInfo)node, xmlWriter);

      var subscribedPDUsCollection = node.SubscribedPDUs;
      // Same rules for PDUs, written under the PDU attribute that the SubscribedPDU parser reads.
      if(subscribedPDUsCollection.Any())
      {
        xmlWriter.WriteStartElement("SubscribedPDUs");
        foreach(IPDU element in subscribedPDUsCollection)
        {
          if(element != null)
          {
            if(!string.IsNullOrWhiteSpace(element.Path))
            {
              xmlWriter.WriteStartElement("SubscribedPDU");
              xmlWriter.WriteAttributeString("PDU", element.Path);

              xmlWriter.WriteEndElement();
            }
            else
            {
              issues.Add(new ValidationIssue
              {
                Severity = SeverityLevel.Error,
                Type = IssueType.InternalError,
                Description = $"{node.ObjectName()}: A cross reference cannot be persisted, because the target object does not have a path. Information is irrevocably lost.",
                AffectedElements = new List<IFBModelObject> { element, node }
              });
            }
          }
        }
        xmlWriter.WriteEndElement();
      }


      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes NoAddress and the provider attributes, and no child elements.
    /// </summary>
    public void Visit(IABFepProperties node, XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("ABFepProperties");
      xmlWriter.WriteAttributeString("NoAddress", node.NoAddress.ToInvariantString());

      Visit((IProviderSpecificInfo)node, xmlWriter);

      xmlWriter.WriteEndElement();
    }


    /// <summary>
    /// Counterpart of LoadFunctionBusObjectProperties: Name and Comment are written only when they
    /// are non-empty.
    /// </summary>
    private void WriteFunctionBusObjectProperties(IFunctionBusObject node, XmlWriter xmlWriter)
    {
      {
        System.String nameValue = node.Name;
        if(nameValue != null && nameValue != "")
          xmlWriter.WriteAttributeString("Name", nameValue.ToInvariantString());
      }
      {
        System.String commentValue = node.Comment;
        if(commentValue != null && commentValue != "")
          xmlWriter.WriteAttributeString("Comment", commentValue.ToInvariantString());
      }
    }

    /// <summary>
    /// Writes the provider type and creator into the element that the caller has opened but not yet
    /// filled with children.
    /// </summary>
    void Visit(IProviderSpecificInfo info, XmlWriter xmlWriter)
    {
      xmlWriter.WriteAttributeString("Provider", info.ProviderType.ToInvariantString());
      xmlWriter.WriteAttributeString("Creator", info.Creator.ToInvariantString());
    }

    /// <summary>
    /// Passes the caller's lists, maps and conflict list on to a new merger. objectsFromPath needs
    /// the same MultiDictionary cast that InitializeForLoad uses.
    /// </summary>
    public IMerger CreateMerger(Dictionary<DefinitionProvider, IMerger> providerMergers, 
      List<Action> actions, List<Action> laterActions, object objectsFromPath, 
      Dictionary<object, string> pathFromObject, List<ConflictInfo> conflicts, List<IValidationIssue> issues)
    {
      return new AbstractBindingApiMerger(providerMergers, actions, laterActions, conflicts, issues, (MultiDictionary<string, object>)objectsFromPath, pathFromObject);
    }

    /// <summary>
    /// A fixed value that every Parse overload stamps onto each node it loads.
    /// </summary>
    public DefinitionProvider ProviderType
    {
      get { return DefinitionProvider.DefProvAbstractBindingApi; }
    }
  }
}
