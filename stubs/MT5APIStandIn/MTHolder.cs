// Stand-in for the trading server's client API (not the vendor's code): the base of every
// config and record object, a plain holder of named values that X() reads and X(v) writes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MetaQuotes.MT5CommonAPI
{
    public abstract class MTHolder
    {
        Dictionary<string, object> m_values = new Dictionary<string, object>();

        /// <summary>Reads a value by name; an unset string reads as "", anything else as its default.</summary>
        internal T V<T>(string name)
        {
            object value;
            if (!m_values.TryGetValue(name, out value) || value == null)
                return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
            if (value is T)
                return (T)value;
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), value is Enum || value is ulong ? (object)Convert.ToUInt64(value) : Convert.ToInt64(value));
            if (value is Enum)
                value = Convert.ToUInt64(value);
            return (T)Convert.ChangeType(value, typeof(T));
        }

        internal MTRetCode V(string name, object value)
        {
            m_values[name] = value;
            return MTRetCode.MT_RET_OK;
        }

        protected T Get<T>([CallerMemberName] string name = null) { return V<T>(name); }
        protected MTRetCode Set(object value, [CallerMemberName] string name = null) { return V(name, value); }
        protected T GetAt<T>(uint pos, [CallerMemberName] string name = null) { return V<T>(name + "#" + pos); }
        protected MTRetCode SetAt(uint pos, object value, [CallerMemberName] string name = null) { return V(name + "#" + pos, value); }

        /// <summary>The list of child holders kept under a name (symbols of a group, tiers of a commission ...).</summary>
        internal List<T> Items<T>(string name) where T : MTHolder
        {
            object list;
            if (!m_values.TryGetValue(name, out list))
                m_values[name] = list = new List<T>();
            return (List<T>)list;
        }

        protected MTRetCode ItemAdd<T>(string name, T item) where T : MTHolder
        {
            if (item == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            Items<T>(name).Add(item.Clone<T>());
            return MTRetCode.MT_RET_OK;
        }

        protected MTRetCode ItemUpdate<T>(string name, uint pos, T item) where T : MTHolder
        {
            List<T> list = Items<T>(name);
            if (item == null || pos >= list.Count)
                return MTRetCode.MT_RET_ERR_PARAMS;
            list[(int)pos] = item.Clone<T>();
            return MTRetCode.MT_RET_OK;
        }

        protected MTRetCode ItemNext<T>(string name, uint pos, T target) where T : MTHolder
        {
            List<T> list = Items<T>(name);
            if (target == null || pos >= list.Count)
                return MTRetCode.MT_RET_ERR_NOTFOUND;
            target.Assign(list[(int)pos]);
            return MTRetCode.MT_RET_OK;
        }

        protected MTRetCode ItemDelete<T>(string name, uint pos) where T : MTHolder
        {
            List<T> list = Items<T>(name);
            if (pos >= list.Count)
                return MTRetCode.MT_RET_ERR_NOTFOUND;
            list.RemoveAt((int)pos);
            return MTRetCode.MT_RET_OK;
        }

        protected uint ItemTotal<T>(string name) where T : MTHolder { return (uint)Items<T>(name).Count; }

        /// <summary>Makes this holder a deep copy of another; child lists are copied item by item.</summary>
        internal void Assign(MTHolder source)
        {
            m_values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in source.m_values)
            {
                System.Collections.IList list = pair.Value as System.Collections.IList;
                if (list != null && !(pair.Value is Array))
                {
                    System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(pair.Value.GetType());
                    foreach (object item in list)
                        copy.Add(item is MTHolder ? ((MTHolder)item).Clone<MTHolder>() : item);
                    m_values[pair.Key] = copy;
                }
                else
                    m_values[pair.Key] = pair.Value;
            }
        }

        internal T Clone<T>() where T : MTHolder
        {
            MTHolder copy = (MTHolder)Activator.CreateInstance(GetType(), true);
            copy.Assign(this);
            return (T)copy;
        }

        public MTRetCode Clear()
        {
            m_values = new Dictionary<string, object>();
            return MTRetCode.MT_RET_OK;
        }
    }

    /// <summary>An array object that a request fills; ToArray never returns null.</summary>
    public abstract class MTHolderArray<T> where T : MTHolder
    {
        internal List<T> m_items = new List<T>();

        public T[] ToArray() { return m_items.ToArray(); }
    }
}
