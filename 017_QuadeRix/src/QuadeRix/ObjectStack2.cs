using System;

namespace QuadeRix
{
  /// <summary>
  /// Provides a stack of objects that throws MelmeTro specific
  /// exceptions.
  /// </summary>
  internal sealed class ObjectStack2
  {
    /// <summary>
    /// Both Pop and Peek raise this code when there is nothing to read.
    /// </summary>
    public const int EmptyStackCode = 3501;

    private ElementList stack = new ElementList();

    /// <summary>Initializes a new instance of the ObjectStack2 class.</summary>
    public ObjectStack2()
    {
    }

    /// <summary>
    /// Inserts an object at the top of the ObjectStack2.
    /// </summary>
    /// <param name="obj">The Object to push onto the ObjectStack2.</param>
    public void Push(Object obj)
    {
      this.stack.Add(obj);
    }

    /// <summary>
    /// Removes and returns the object at the top of the ObjectStack2.
    /// </summary>
    /// <returns>An object.</returns>
    public Object Pop()
    {
      if (this.IsEmpty()) {
        throw new ConnectionException(EmptyStackCode, "Stack is empty.");
      }
      // The top of the stack is the end of the list, so Push and Pop both work at index Size()-1.
      Object retVal = this.stack.GetItem(Size()-1);
      // The item is read before it is removed, because the removal changes the count.
      this.stack.RemoveAtIndex(Size()-1);
      return retVal;
    }

    /// <summary>Returns the object at the top of the ObjectStack2.</summary>
    /// <returns>An object.</returns>
    public Object Peek()
    {
      if (this.IsEmpty()) {
        throw new ConnectionException(EmptyStackCode, "Stack is empty.");
      }
      return this.stack.GetItem(Size()-1);
    }
    /// <summary>Returns the number of objects on the ObjectStack2.</summary>
    /// <returns>An Integer.</returns>
    public int Size()
    {
      return this.stack.GetCount();
    }
    /// <summary>
    /// Returns a value indicating whether a ObjectStack2 is empty or not.
    /// </summary>
    /// <returns>
    /// true if the ObjectStack2 is empty; otherwise, false.
    /// </returns>
    public bool IsEmpty()
    {
      return (Size() == 0);
    }

    /// <summary>
    /// Removes all objects from the Stack.
    /// </summary>
    public void Clear()
    {
      this.stack.Clear();
    }
    /// <summary>Returns the object at the specifed position.</summary>
    /// <returns>An object.</returns>
    public Object PeekAt(int pos)
    {
      // Position counts from the top: 0 is the top item, so with 5 items pos 2 reads index 5-2-1 =
      // 2. There is no empty check here, so an out-of-range pos reaches the list unguarded.
      return this.stack.GetItem(Size()-pos-1);
    }
  }
}
