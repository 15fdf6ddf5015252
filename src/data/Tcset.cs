/*
 * Keeps IDataob objects both in an ordered list and in a dictionary by map key, and each object
 * records its own list position through SetIndex. The Put methods replace an object that has the
 * same key in place, or add a new one. Del removes an object, while Sort, Reset and Reindex keep
 * the stored positions equal to the list positions. Fwd, Bwd and their noloop variants step
 * through the list by those stored positions, falling back to key comparison when a key is
 * unknown. reverseOrder flips sorting, key comparison and where PutActivity adds.
 */
using System;
using System.Collections.Generic;
using draterel.util;

namespace draterel.data
{
    public class Tcset
    {
        private const string TAG = "Tcset";
        /// <summary>
        /// The list and the map hold the same objects, and the object at list position i should
        /// report GetIndex() == i.
        /// </summary>
        private readonly List<IDataob> list;
        private readonly Dictionary<string, IDataob> map;
        private bool reverseOrder;
        private bool limitDebug;

        public Tcset()
        {
            list = [];
            map = [];
            reverseOrder = false;
        }

        /// <summary>
        /// map.Add throws ArgumentException on a key already present. Appended objects are
        /// renumbered to their positions here.
        /// </summary>
        public void PutAll(Tcset tcset)
        {
            // If the incoming map repeats a key, map.Add throws after the list has already taken
            // all incoming objects, leaving the two containers out of step.
            list.AddRange(tcset.GetList());
            foreach (var kvp in tcset.GetMap())
            {
                map.Add(kvp.Key, kvp.Value);
            }
            Reindex();
        }

        public void SetReverseOrder(bool b)
        {
            reverseOrder = b;
        }

        /// <summary>
        /// Always stores newob under mapkey, and returns the object it displaced or null if the key
        /// was new.
        /// </summary>
        private IDataob AddReplaceMap(string mapkey, IDataob newob)
        {
            if (!map.TryGetValue(mapkey, out IDataob olddata))
            {
                olddata = null;
            }
            map[mapkey] = newob;
            return olddata;
        }

        /// <summary>
        /// A new key is appended to the end of the list, and a known key takes the old object's
        /// list position, so order is kept. If the map knew the key but no list entry has it,
        /// FindListIndex logs an error and the object is appended.
        /// </summary>
        public void PutPop(IDataob newob)
        {
            var key = newob.GetMapKey();
            var oldob = AddReplaceMap(key, newob);
            if (oldob == null)
            {
                AddPop(newob);
            }
            else
            {
                int index = FindListIndex(key);
                if (index < 0)
                {
                    AddPop(newob);
                }
                else
                {
                    Set(oldob, index, newob);
                }
            }
        }

        /// <summary>
        /// The new object inherits the old one's position; the old object keeps its stored index.
        /// </summary>
        private void Set(IDataob oldob, int index, IDataob newob)
        {
            newob.SetIndex(index);
            list[index] = newob;
            oldob.ToLog(oldob, "replaced/old");
            newob.ToLog(newob, "replaced/new");
        }

        private void AddPop(IDataob newob)
        {
            newob.SetIndex(list.Count);
            list.Add(newob);
            newob.ToLog(newob, "added");
        }

        public void PutActivity(IDataob newob)
        {
            var key = newob.GetMapKey();
            var oldob = AddReplaceMap(key, newob);
            if (oldob == null)
            {
                AddActivity(newob);
            }
            else
            {
                int index = FindListIndex(key);
                if (index < 0)
                {
                    AddActivity(newob);
                }
                else
                {
                    Set(oldob, index, newob);
                }
            }
        }

        private void AddActivity(IDataob newob)
        {
            // Front insertion shifts every other object, so Reindex renumbers them. Example: with
            // A at 0 and B at 1, adding C gives C 0, A 1, B 2.
            if (reverseOrder)
            {
                newob.SetIndex(0);
                list.Insert(0, newob);
                Reindex();
            }
            else
            {
                newob.SetIndex(list.Count);
                list.Add(newob);
            }
            newob.ToLog(newob, "added");
        }

        /// <summary>
        /// Returns the removed object, or null for an unknown key; Reindex then closes the gap in
        /// positions.
        /// </summary>
        public IDataob Del(string key)
        {
            const string TAG = "Tcset/del";
            if (map.TryGetValue(key, out IDataob dataob))
            {
                map.Remove(key);
                int index = FindListIndex(key);
                if (index >= 0)
                {
                    list.RemoveAt(index);
                    Reindex();
                    Tclog.D(TAG, "deleted " + key);
                }
            }
            return dataob;
        }

        /// <summary>
        /// Moves the map entry from oldKey to the object's current GetMapKey and leaves the list
        /// untouched. If the new key was already in use, that map entry is overwritten while the
        /// list keeps both objects.
        /// </summary>
        public void KeyChange(string oldKey)
        {
            var ob = Get(oldKey);
            if (ob != null)
            {
                map.Remove(oldKey);
                map[ob.GetMapKey()] = ob;
            }
        }

        public IDataob Get(string key)
        {
            if (!map.TryGetValue(key, out IDataob dataob) && !limitDebug)
            {
                Tclog.D("Tcset/get", "cannot find key=" + key);
            }
            return dataob;
        }

        /// <summary>
        /// Returns the live list, so changes made through it bypass the map and the stored
        /// positions.
        /// </summary>
        public List<IDataob> GetList()
        {
            return list;
        }

        private Dictionary<string, IDataob> GetMap()
        {
            return map;
        }

        public IDataob Fst()
        {
            if (list.Count == 0) { return null; }
            return list[0];
        }

        public IDataob Lst()
        {
            if (list.Count == 0) { return null; }
            return list[list.Count - 1];
        }

        // return next in fwd-sequence, rolling around list
        public IDataob Fwd(string key)
        {
            if (list.Count == 0) { return null; }
            var ob = Get(key);
            // For a key that is not in the map, FindNext picks the first object in list order
            // whose key sorts after it.
            if (ob == null)
            {
                return FindNext(key);
            }
            // The last position wraps to the first object; for example, with three objects, index
            // 2 gives Fst().
            var index = ob.GetIndex();
            var size = list.Count - 1;
            if (index == size)
            {
                return Fst();
            }
            if (index < size)
            {
                return list[index + 1];
            }
            return null;
        }

        // return next in fwd-sequence, not rolling around list
        public IDataob Fwdnoloop(string key)
        {
            if (list.Count == 0) { return null; }
            var ob = Get(key);
            if (ob == null) { return null; }
            var nob = Fwd(key);
            // Fwd wraps, so a next index that is not greater means the end was reached. With a
            // single object, Fwd returns that object itself and this yields null.
            if (nob != null)
            {
                if (nob.GetIndex() <= ob.GetIndex())
                {
                    return null;
                }
            }
            return nob;
        }

        // return next in bkwd-sequence, rolling around list
        public IDataob Bwd(string key)
        {
            if (list.Count == 0) { return null; }
            var ob = Get(key);
            if (ob == null)
            {
                return FindPrev(key);
            }
            var index = ob.GetIndex();
            if (index == 0)
            {
                return Lst();
            }
            return list[index - 1];
        }

        // return next in bkwd-sequence, not rolling around list
        public IDataob Bwdnoloop(string key)
        {
            if (list.Count == 0) { return null; }
            var ob = Get(key);
            if (ob == null) { return null; }
            var nob = Bwd(key);
            if (nob != null)
            {
                if (nob.GetIndex() >= ob.GetIndex())
                {
                    return null;
                }
            }
            return nob;
        }

        public bool IsFirst(IDataob dataob)
        {
            return dataob.GetIndex() == 0;
        }

        public bool IsLast(IDataob dataob)
        {
            return (dataob.GetIndex()) == (list.Count - 1);
        }

        /// <summary>
        /// Linear scan; if no key sorts after key under Compare, it wraps to list[0].
        /// </summary>
        private IDataob FindNext(string key)
        {
            IDataob ndataob = null;
            for (int i = 0; i < list.Count; i++)
            {
                if (Compare(list[i].GetMapKey(), key) > 0) { ndataob = list[i]; break; }
            }
            if (ndataob == null)
            {
                ndataob = list[0];
            }
            return ndataob;
        }

        /// <summary>
        /// string.CompareTo is culture-sensitive; reverseOrder swaps the operands, so "after" means
        /// an earlier key.
        /// </summary>
        private int Compare(string key1, string key2)
        {
            if (reverseOrder)
            {
                return key2.CompareTo(key1);
            }
            else
            {
                return key1.CompareTo(key2);
            }
        }

        private IDataob FindPrev(string key)
        {
            IDataob ndataob = null;
            for (int i = (list.Count - 1); i >= 0; i--)
            {
                if (Compare(GetList()[i].GetMapKey(), key) < 0) { ndataob = GetList()[i]; break; }
            }
            if (ndataob == null)
            {
                ndataob = list[list.Count - 1];
            }
            return ndataob;
        }

        /// <summary>
        /// Linear search by GetMapKey. It logs and returns -1 when the key is absent, which both
        /// Put methods treat as a signal to add the object.
        /// </summary>
        private int FindListIndex(string key)
        {
            const string TAG = "Tcset/FindListIndex";
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].GetMapKey().Equals(key)) { return i; }
            }
            Tclog.E(TAG, "cannot find key=" + key);
            return -1;
        }

        public int Size()
        {
            return list.Count;
        }

        public void ToLog()
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i].ToLog();
            }
        }

        /// <summary>
        /// Sorts by GetSortKey, descending when reverseOrder is set, and Reindex stores the new
        /// positions. List.Sort is not stable, so objects with equal sort keys may swap places.
        /// </summary>
        public void Sort()
        {
            if (reverseOrder)
            {
                list.Sort(
                    (IDataob o1, IDataob o2) =>
                        o2.GetSortKey().CompareTo(o1.GetSortKey())
                    );
            }
            else
            {
                list.Sort(
                    (IDataob o1, IDataob o2) =>
                        o1.GetSortKey().CompareTo(o2.GetSortKey())
                    );
            }
            Reindex();
        }

        private void Reindex()
        {
            var n = list.Count;
            for (int i = 0; i < n; i++)
            {
                list[i].SetIndex(i);
            }
        }

        // Renew this set's list and map-containers, but holds on to dataobs.
        // This is so when a dataobs GetMapKey() now has an update value, 
        // this will be reflected in the set.
        public void Reset()
        {
            // The snapshot is needed because Clear empties the list being read. PutPop then
            // re-adds the objects in their old order under their current map keys, and two objects
            // that now share a key collapse to the later one, placed where the earlier one was.
            var v = new List<IDataob>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                v.Add(list[i]);
            }
            Clear();
            for (int i = 0; i < v.Count; i++)
            {
                PutPop(v[i]);
            }
        }

        public void Clear()
        {
            list.Clear();
            map.Clear();
        }

        public void SetLimitDebug(bool b)
        {
            const string TAG = "Tcset/setLimitDebug";
            limitDebug = b;
            Tclog.D(TAG, "limitDebug=" + limitDebug);
        }

        public bool IsReverseOrder() => reverseOrder;

    }
}
