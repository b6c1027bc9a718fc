// Stand-in for the host's API (not the host itself): the result type and the id and list
// implementations that the plug-in, its tests and the example use.
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Vector.CANoe.FunctionBus.Editing;

namespace Vector.CANoe.FunctionBus
{
  /// <summary>
  /// Result of a provider's load or store call.
  /// </summary>
  public enum FunctionBusLibraryResult
  {
    Success
  }
}

namespace Vector.CANoe.FunctionBus.ApiImpl
{
  /// <summary>
  /// Hands out ids that are unique within the process.
  /// </summary>
  public static class IdGenerator
  {
    private static long sLastId;

    public static long GetNextId()
    {
      return Interlocked.Increment(ref sLastId);
    }
  }

  /// <summary>
  /// An ordered list of model objects.
  /// </summary>
  public class EditableObjectList<T> : IEditableObjectList<T>
  {
    private readonly List<T> mElements = new List<T>();

    public uint Size
    {
      get { return (uint)mElements.Count; }
    }

    public T GetElement(uint index)
    {
      return mElements[(int)index];
    }

    public void AddElement(T element)
    {
      mElements.Add(element);
    }

    public void RemoveElement(T element)
    {
      mElements.Remove(element);
    }

    public void Clear()
    {
      mElements.Clear();
    }

    public IEnumerator<T> GetEnumerator()
    {
      return mElements.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
