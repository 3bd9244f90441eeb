using System;
using System.Collections.Generic;

namespace SolreTec.Common.Tools
{
    public class EventManager
    {
        private readonly Dictionary<string, List<Action<object?[]>>> _handlers = new();

        public void Add(string name, Action<object?[]> handler)
        {
            if (!_handlers.TryGetValue(name, out var handlers))
                _handlers[name] = handlers = new List<Action<object?[]>>();
            handlers.Add(handler);
        }

        public void Remove(string name, Action<object?[]> handler) => _handlers.GetValueOrDefault(name)?.Remove(handler);

        public void Invoke(string name, params object?[] args)
        {
            if (!_handlers.TryGetValue(name, out var handlers))
                return;
            foreach (var handler in handlers.ToArray())
                handler(args);
        }
    }
}
