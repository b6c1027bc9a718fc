// Stand-in for the host's API (not the host itself): the helpers that providers use to parse,
// write and resolve references by path, and the data of the visitor phases.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Vector.CANoe.FunctionBus.Editing;

namespace Vector.CANoe.FunctionBus.Persistency.Helpers
{
  /// <summary>
  /// A dictionary that holds any number of values under one key.
  /// </summary>
  public class MultiDictionary<TKey, TValue>
  {
    private readonly Dictionary<TKey, List<TValue>> mValues = new Dictionary<TKey, List<TValue>>();

    /// <summary>
    /// The values under the key, in the order they were added; none for an unknown key.
    /// </summary>
    public IEnumerable<TValue> this[TKey key]
    {
      get { return key != null && mValues.TryGetValue(key, out var values) ? values : Enumerable.Empty<TValue>(); }
    }

    public void Add(TKey key, TValue value)
    {
      if (!mValues.TryGetValue(key, out var values))
      {
        mValues[key] = values = new List<TValue>();
      }
      values.Add(value);
    }

    public bool Remove(TKey key)
    {
      return mValues.Remove(key);
    }
  }

  public static class PersistencyHelpers
  {
    /// <summary>
    /// The object registered under the path as T; else null, and an issue that names the label and
    /// the path.
    /// </summary>
    public static T Resolve<T>(this MultiDictionary<string, object> objectsFromPath, string path,
      IFBModelObject referencingObject, string label, List<IValidationIssue> issues) where T : class
    {
      T result = objectsFromPath[path].OfType<T>().FirstOrDefault();
      if (result == null)
      {
        issues.Add(Issue(SeverityLevel.Error, IssueType.UnresolvedReference,
          $"{label}: no {typeof(T).Name} found under the path '{path}'.", referencingObject));
      }
      return result;
    }

    /// <summary>
    /// A missing attribute gives the default parsed, and a null default gives default(T).
    /// </summary>
    public static T ParseAttribute<T>(this XElement element, string name, string defaultValue, List<IValidationIssue> issues)
    {
      string value = element.Attribute(name)?.Value ?? defaultValue;
      return value == null ? default(T) : ParseValue<T>(element, name, value, issues);
    }

    /// <summary>
    /// A missing attribute is an issue and gives default(T).
    /// </summary>
    public static T ParseAttribute<T>(this XElement element, string name, List<IValidationIssue> issues)
    {
      XAttribute attribute = element.Attribute(name);
      if (attribute == null)
      {
        issues.Add(Issue(SeverityLevel.Error, IssueType.MissingValue,
          $"{element.Name}: attribute '{name}' is missing.", null));
        return default(T);
      }
      return ParseValue<T>(element, name, attribute.Value, issues);
    }

    private static T ParseValue<T>(XElement element, string name, string value, List<IValidationIssue> issues)
    {
      try
      {
        return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
      }
      catch (Exception e) when (e is FormatException || e is ArgumentException)
      {
        issues.Add(Issue(SeverityLevel.Error, IssueType.InvalidValue,
          $"{element.Name}: '{value}' is not a valid {typeof(T).Name} for attribute '{name}'.", null));
        return default(T);
      }
    }

    /// <summary>
    /// An issue for each child element whose name is not in the list; none for a null element.
    /// </summary>
    public static IEnumerable<IValidationIssue> YieldIssuesForUnknownTags(this XElement element, IFBModelObject node,
      params string[] knownTags)
    {
      return UnknownNames(element, node, element?.Elements().Select(child => child.Name), knownTags, "element");
    }

    /// <summary>
    /// An issue for each attribute whose name is not in the list; none for a null element.
    /// </summary>
    public static IEnumerable<IValidationIssue> YieldIssuesForUnknownAttributes(this XElement element, IFBModelObject node,
      params string[] knownAttributes)
    {
      return UnknownNames(element, node, element?.Attributes().Select(attribute => attribute.Name), knownAttributes, "attribute");
    }

    private static IEnumerable<IValidationIssue> UnknownNames(XElement element, IFBModelObject node, IEnumerable<XName> names,
      string[] knownNames, string kind)
    {
      return (names ?? Enumerable.Empty<XName>()).Where(name => !knownNames.Contains(name.LocalName)).Select(name =>
        Issue(SeverityLevel.Warning, IssueType.UnknownElement, $"{element.Name}: unknown {kind} '{name}' is ignored.", node));
    }

    /// <summary>
    /// The value as written to a file: XML's form for booleans, the invariant culture's for numbers.
    /// </summary>
    public static string ToInvariantString(this object value)
    {
      if (value is bool flag)
      {
        return XmlConvert.ToString(flag);
      }
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static ValidationIssue Issue(SeverityLevel severity, IssueType type, string description, IFBModelObject node)
    {
      return new ValidationIssue
      {
        Severity = severity,
        Type = type,
        Description = description,
        AffectedElements = node == null ? new List<IFBModelObject>() : new List<IFBModelObject> { node }
      };
    }
  }

  /// <summary>
  /// Data of the PreflightCheck phase.
  /// </summary>
  public class RemoveIncompleteObjectsData
  {
    /// <summary>
    /// Set by a visitor when the object it visits is incomplete.
    /// </summary>
    public bool isObjectIncomplete;

    /// <summary>
    /// The objects that were removed from the library.
    /// </summary>
    public ICollection<IFBModelObject> removedObjects = new HashSet<IFBModelObject>();
  }

  /// <summary>
  /// Data of the ExplicitReferenceResets phase.
  /// </summary>
  public class ResetReferencesData
  {
    public List<Action> Actions { get; set; } = new List<Action>();
    public MultiDictionary<string, object> ObjectsFromPath { get; set; }
    public List<IValidationIssue> Issues { get; set; } = new List<IValidationIssue>();
  }
}
