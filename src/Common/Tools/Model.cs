using System.Collections.Generic;

namespace SolreTec.Common.Tools
{
    // The game's fields by key; a field's change is raised on EventManager under the field's key
    public static class Model
    {
        private static readonly Dictionary<string, object?> _fields = new();

        public static EventManager EventManager { get; } = new();

        public static T Get<T>(string key, T defaultValue) =>
            _fields.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

        public static void Set(string key, object? value)
        {
            _fields[key] = value;
            Refresh(key);
        }

        public static void Refresh(string key) => EventManager.Invoke(key, _fields.GetValueOrDefault(key));
    }
}
