/*
 * Runs the host's side of the abstract-binding provider from the command line. check loads one
 * library, removes the named objects, and runs every visitor phase in enum order over all
 * communication objects and then all provider objects, optionally applying the first auto-fix of
 * each new issue. It then prints the stored library. merge loads three versions, merges their
 * provider objects slot by slot into the local one with local winning conflicts, and prints it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANoe.FunctionBus.AbstractBindingApi.Persistency;
using Vector.CANoe.FunctionBus.Editing;
using Vector.CANoe.FunctionBus.Persistency;
using Vector.CANoe.FunctionBus.Persistency.Helpers;

namespace AbstractBindingApi.Example
{
  /// <summary>
  /// Does the host's part for the abstract-binding provider, which is started by its host:
  ///   check LIBRARY [--remove PATH]... [--fix]   load, run the visitor phases, store
  ///   merge ORIGINAL INCOMING LOCAL               three-way merge of the provider's objects
  /// </summary>
  internal static class Program
  {
    private static readonly IAdditionalPersistencyProvider Provider = AdditionalPersistencyProvider.Instance;

    /// <summary>
    /// Exit code 2 for a wrong command line, 1 when a merge's slot counts differ, otherwise 0
    /// whatever issues were printed.
    /// </summary>
    private static int Main(string[] args)
    {
      if (args.Length >= 2 && args[0] == "check")
      {
        return Check(args[1], args.Skip(2).ToList());
      }
      if (args.Length == 4 && args[0] == "merge")
      {
        return Merge(args[1], args[2], args[3]);
      }
      Console.Error.WriteLine("usage: check LIBRARY [--remove PATH]... [--fix] | merge ORIGINAL INCOMING LOCAL");
      return 2;
    }

    private static int Check(string fileName, List<string> options)
    {
      var file = new LibraryFile(fileName, Provider);
      file.Issues.ForEach(Print);
      // printed counts issues already shown, so each later batch prints only newly appended ones.
      int printed = file.Issues.Count;
      var removed = new HashSet<IFBModelObject>();
      // Search resumes after each path, so a path spelled --remove is not taken as a flag. E.g.
      // --remove A.B --fix --remove C removes A.B, then C; a trailing --remove without a path ends
      // the loop.
      for (int i = options.IndexOf("--remove"); i >= 0 && i + 1 < options.Count; i = options.IndexOf("--remove", i + 2))
      {
        file.Remove(options[i + 1], removed);
      }
      // The reset phase adds its issues straight to file.Issues and resolves paths against the
      // file's own map; phases without an entry get null data.
      var reset = new ResetReferencesData { ObjectsFromPath = file.Paths, Issues = file.Issues };
      var phaseData = new Dictionary<VisitPhase, object>
      {
        [VisitPhase.PreflightCheck] = new RemoveIncompleteObjectsData { removedObjects = removed },
        [VisitPhase.ExplicitReferenceResets] = reset
      };
      foreach (VisitPhase phase in Enum.GetValues<VisitPhase>())
      {
        IAdditionalInfoVisitor visitor = Provider.CreateVisitor(
          new LibraryVisitor { Library = file.Library, LibraryPart = file.Part }, phase, file.Issues);
        visitor.SetVisitorSpecificData(phaseData.GetValueOrDefault(phase));
        // ToList iterates a snapshot, so library changes made by a visitor do not disturb the
        // loop.
        foreach (CommunicationObject co in file.CommunicationObjects.ToList())
        {
          visitor.VisitCoreObject(co);
        }
        foreach (var slot in file.Slots)
        {
          visitor.VisitAdditionalInfoObject(file.Get(slot));
        }
        // Steps the reset phase queued run after it has visited everything, and the list is
        // emptied for the next phase.
        reset.Actions.ForEach(action => action());
        reset.Actions.Clear();
        // Count is re-read each pass, so issues raised by an auto-fix are printed, and possibly
        // fixed, in this same loop.
        for (; printed < file.Issues.Count; printed++)
        {
          Print(file.Issues[printed]);
          IAutoFix fix = file.Issues[printed].AutoFixes.FirstOrDefault();
          if (options.Contains("--fix") && fix != null)
          {
            fix.Action();
            Console.WriteLine($"  fixed: {fix.Description}");
          }
        }
      }
      string library = file.Write();
      file.Issues.Skip(printed).ToList().ForEach(Print);
      Console.Write(library);
      return 0;
    }

    private static int Merge(string originalName, string incomingName, string localName)
    {
      var files = new[] { originalName, incomingName, localName }.Select(name => new LibraryFile(name, Provider)).ToList();
      files.ForEach(file => file.Issues.ForEach(Print));
      LibraryFile original = files[0], incoming = files[1], local = files[2];
      // Slots are matched by index, so counts such as 3, 3, 4 end the merge with exit 1.
      if (files.Any(file => file.Slots.Count != local.Slots.Count))
      {
        Console.WriteLine($"Error: the files hold {string.Join(", ", files.Select(file => file.Slots.Count))} abstract-binding objects; a merge matches them by order.");
        return 1;
      }
      var conflicts = new List<ConflictInfo>();
      // The merger shares local's actions, path map and issues, so merged references resolve
      // against the local file when RunActions runs below.
      IMerger merger = Provider.CreateMerger(new Dictionary<DefinitionProvider, IMerger>(), local.Actions, new List<Action>(),
        local.Paths, new Dictionary<object, string>(), conflicts, local.Issues);
      merger.SetTargetPart(local.Part);
      int printed = local.Issues.Count;
      for (int i = 0; i < local.Slots.Count; i++)
      {
        IProviderSpecificInfo originalInfo = original.Get(original.Slots[i]), incomingInfo = incoming.Get(incoming.Slots[i]);
        IProviderSpecificInfo localInfo = local.Get(local.Slots[i]);
        IFBModelObject merged;
        if (merger.CompareAdditionalInfoObjects(incomingInfo, localInfo, true))
        {
          merged = merger.CloneAdditionalInfoObject(localInfo);
        }
        else
        {
          merger.MergeAdditionalInfoObjects(originalInfo, incomingInfo, localInfo, out merged, local.Slots[i].Owner as IFBModelObject,
            LibraryFile.PathOf(local.Slots[i].Owner), new KeepLocal());
        }
        // The result replaces local's object in the same slot; a result that is no
        // IProviderSpecificInfo makes the cast throw.
        local.Set(local.Slots[i], (IProviderSpecificInfo)merged);
      }
      local.RunActions();
      foreach (ConflictInfo conflict in conflicts)
      {
        Console.WriteLine($"Conflict {conflict.Path}: original {conflict.Original}, incoming {conflict.Incoming}, local {conflict.Local}; local kept");
      }
      string library = local.Write();
      local.Issues.Skip(printed).ToList().ForEach(Print);
      Console.Write(library);
      return 0;
    }

    private static void Print(IValidationIssue issue)
    {
      Console.WriteLine($"{issue.Severity} {issue.Type}: {issue.Description}");
    }

    /// <summary>
    /// Decides each conflict for local's value.
    /// </summary>
    private class KeepLocal : IConflictHandler
    {
      public object Resolve(ConflictInfo conflict)
      {
        return conflict.Local;
      }
    }
  }
}
