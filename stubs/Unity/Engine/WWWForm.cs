// Stand-in for Unity (UnityEngine.WWWForm), written from its callers: fields sent as application/x-www-form-urlencoded.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
