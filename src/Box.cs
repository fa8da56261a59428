/*
 * Holds one value of type T that can be read or replaced.
 */
using System.Numerics;

namespace SELVEREN.Common;

public class Box<T>
{
    public Box(T value)
    {
        Item = value;
    }

    public T Item { get; set; }
}
