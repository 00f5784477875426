// Stand-in for SimpleAnalytics' AnalyticsForm (a keyed store of recorded values).
using System;
using System.Collections.Generic;

namespace SimpleAnalytics
{
    public class AnalyticsForm
    {
        private readonly Dictionary<string, object> values;

        public AnalyticsForm(IDictionary<string, object> values)
        {
            this.values = new Dictionary<string, object>(values);
        }

        /// The value recorded under the key, converted to T when it is another number type.
        public T Get<T>(string key)
        {
            object value = values[key];
            if (value is T typed) return typed;
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
