/*
 * A list indexed by any integer. Nonnegative indices live in forward, and negative ones in
 * backward, with -1 at backward[0]. Reading or writing past either end first grows that side,
 * filling each new slot with defaultElem called on that slot's own index. Enumeration runs from
 * MinIdx up to MaxIdx - 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

[Serializable]
public class DList<T> : IEnumerable<T>
{
    public DList(Func<int, T> defaultElem)
    {
        forward = new List<T>();
        backward = new List<T>();
        this.defaultElem = defaultElem;
    }
    public void Add(T elem)
    {
        forward.Add(elem);
    }
    public void Pop()
    {
        // Removes the highest nonnegative element. An empty forward list throws.
        forward.RemoveAt(forward.Count - 1);
    }
    public void BAdd(T elem)
    {
        backward.Add(elem);
    }
    public void BPop()
    {
        backward.RemoveAt(backward.Count - 1);
    }
    public int MinIdx()
    {
        // MinIdx is inclusive and MaxIdx exclusive. With two backward and three forward elements,
        // the range is -2..2.
        return -backward.Count;
    }
    public int MaxIdx()
    {
        return forward.Count;
    }
    public List<T> forward;
    public List<T> backward;
    /// <summary>
    /// Not serialized, so a deserialized DList has no default until this is set again.
    /// </summary>
    [NonSerialized] public Func<int, T> defaultElem;
    public T this[int idx]
    {
        get{
            if(idx >= 0)
            {
                while (idx > forward.Count - 1) {
                    int dIdx = forward.Count;
                    forward.Add(defaultElem(dIdx));
                }
                return forward[idx]; 
            }
            // -1 maps to 0 and -3 to 2. With one backward element, the next fill slot has index
            // -2.
            int invIdx = (-idx) - 1;
            while (invIdx > backward.Count - 1)
            {
                int dIdx = -backward.Count - 1;
                backward.Add(defaultElem(dIdx));
            }

            return backward[invIdx];
        }
        set {
            if (idx >= 0)
            {
                while (idx > forward.Count - 1)
                {
                    int dIdx = forward.Count;
                    forward.Add(defaultElem(dIdx));
                }
                forward[idx] = value;
                return;
            }
            int invIdx = (-idx) - 1;
            while (invIdx > backward.Count - 1)
            {
                int dIdx = -backward.Count - 1;
                backward.Add(defaultElem(dIdx));
            }
            backward[invIdx] = value;
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        // backward is read in reverse so the output is in ascending index order.
        for(int i = backward.Count-1; i >= 0; i--)
        {
            yield return backward[i];
        }
        for (int i = 0; i < forward.Count; i++)
        {
            yield return forward[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
