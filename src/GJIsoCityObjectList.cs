/*
 * Keeps city objects in two parallel structures. The objs list holds membership and the count, and
 * a doubly linked chain runs through each object's prev/next, with first and last as its ends,
 * which callers walk in order. Add and InsertAfter update both structures, but InsertBackAfter and
 * RemoveTemporary touch only the chain, so an object can be unlinked and relinked elsewhere while
 * it is still counted. SortSimple reorders objs and then rebuilds the whole chain from it, whereas
 * Sort reorders objs alone and leaves the chain as it was.
 */
using UnityEngine;
using System.Collections.Generic;

public class GJIsoCityObjectList
{
    public List<GJIsoCityObject> objs;
    bool empty = true;
    int _count = 0;

    public GJIsoCityObject first, last;

    public GJIsoCityObjectList()
    {
        objs = new List<GJIsoCityObject>();
    }

    public void Add(GJIsoCityObject obj)
    {
        // The empty flag is re-derived from the count here, so a list emptied through Remove
        // starts a fresh chain.
        if (_count == 0)
            empty = true;
        if (!empty)
        {
            obj.prev = last;
            last.next = obj;
        }
        else obj.prev = null;
        objs.Add(obj);
        obj.next = null;
        _count++;
        if (empty)
            first = obj;
        empty = false;
        last = obj;
    }

    public void InsertBackAfter(GJIsoCityObject after_obj, GJIsoCityObject returning_obj)
    {
        if(after_obj == null)
        {
            returning_obj.next = first;
            if (first != null)
                first.prev = returning_obj;
            first = returning_obj;
            returning_obj.prev = null;
        } else
        {
            returning_obj.prev = after_obj;
            returning_obj.next = after_obj._next;
            after_obj.next = returning_obj;
            if (!returning_obj.next_is_null)
                returning_obj._next.prev = returning_obj;
        }
        if(returning_obj.next_is_null)
            last = returning_obj;
    }

    /// <summary>
    /// Берущиеся элементы должны быть обязательно уже вынуты!
    /// </summary>
    public void InsertAfter(GJIsoCityObject after_obj, GJIsoCityObject obj)
    {
        // Links the object into the chain first, then registers it in objs and the count.
        InsertBackAfter(after_obj, obj);
        _count++;
        empty = false;
        objs.Add(obj);
    }

    public void RemoveTemporary(GJIsoCityObject obj)
    {
        // Patches the neighbours around obj, or moves first/last when obj sits at an end; objs and
        // the count are left unchanged.
        if (obj.prev_is_null)
            first = obj._next;
        else obj._prev.next = obj._next;
        if (obj.next_is_null)
            last = obj._prev;
        else obj._next.prev = obj._prev;
        obj.next = obj.prev = null;
    }

    public void Remove(GJIsoCityObject obj)
    {
        objs.Remove(obj);
        _count--;
        empty = _count == 0;
        // Unlinks only when obj is still in the chain: it has a neighbour, or it is the sole
        // linked element held in first.
        if (!obj.prev_is_null || !obj.next_is_null || first == obj)
            RemoveTemporary(obj);
    }

    public void SortSimple()
    {
        objs.Sort(CompareObjectsSimple);
        SyncronizeLinks();
    }

    public void Sort()
    {
        objs.Sort(CompareObjectsByPos);
    }

    void SyncronizeLinks()
    {
        if (_count == 0)
            return;
        // The count is refreshed from objs before relinking; objs [A,B,C] yields A.prev null,
        // A.next B, B.next C, C.next null, first A and last C.
        _count = objs.Count;
        GJIsoCityObject prev = null, current = objs[0];
        bool next = true;

        int i = 0;
        do
        {
            GJIsoCityObject q = current;
            q.prev = prev;
            if(++i >= _count)
            {
                next = false;
                current = null;
            }
            else current = objs[i];
            q.next = current;
            prev = q;
        } while (next);

        first = objs[0];
        last = objs[objs.Count - 1];
    }

    static int CompareObjectsSimple(GJIsoCityObject a, GJIsoCityObject b)
    {
        // Orders by the diagonal y + x + size_x, then by y - x; a at (2,3) with size_x 2 and b at
        // (4,1) with size_x 2 both give 7, and the tie returns (3-2)-(1-4)=4, so a sorts after b.
        int ap = (int)(a._y + a._x + a.size_x), bp = (int)(b._y + b._x + b.size_x);
        if (ap == bp)
            return (int)(a._y - a._x - (b._y - b._x));
        else return ap - bp;
    }

    static int CompareObjectsByPos(GJIsoCityObject a, GJIsoCityObject b)
    {
        // Row-major key: y dominates, and x breaks ties within a row.
        return (int)((a._y * 500000 + a._x) - (b._y * 500000 + b._x));
    }

    public int Count { get { return _count; } }
}
