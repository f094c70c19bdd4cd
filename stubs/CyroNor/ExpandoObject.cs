// Stand-in for CyroNor.ExpandoObject (the message server's reply object): a dictionary of named values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CyroNor
{
    public class ExpandoObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get { return values.TryGetValue(key, out object v) ? v : null; }
            set { values[key] = value; }
        }

        // False and default when absent or not convertible; numbers and strings convert to T.
        public bool TryGetMember<T>(string key, out T value)
        {
            value = default(T);
            if (!values.TryGetValue(key, out object v)) return false;
            try
            {
                Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (v == null || v is T) value = (T)v;
                else if (t == typeof(string)) value = (T)(object)Convert.ToString(v, CultureInfo.InvariantCulture);
                else value = (T)Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
