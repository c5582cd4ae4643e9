/*
 * Adds stack operations to List<T> and treats the last element as the top. Pop and Peek throw
 * InvalidOperationException when empty, while inherited members such as RemoveAll remain
 * available.
 */
namespace Cybevel.Core.Navigation;

internal class StackList<T> : List<T>
{
    public void Push(T item)
    {
        base.Add(item);
    }

    public T Pop()
    {
        if (this.Count == 0)
        {
            throw new InvalidOperationException("Stack is empty.");
        }

        T item = this[this.Count - 1];
        this.RemoveAt(this.Count - 1);
        return item;
    }

    public T Peek()
    {
        if (this.Count == 0)
        {
            throw new InvalidOperationException("Stack is empty.");
        }

        return this[this.Count - 1];
    }
}
