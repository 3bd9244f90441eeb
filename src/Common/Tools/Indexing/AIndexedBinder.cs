using System;
using System.Collections.Generic;
using org.RvnTools.Core.Path;
using UnityEngine;

namespace SolreTec.Common.Tools.Indexing
{
    // A view bound to one place (its Index): binds on enable and on an index change, plays its paths and updates each frame
    public abstract class AIndexedBinder : MonoBehaviour, IIndexed
    {
        private readonly List<Action<float>> _updates = new();
        private readonly List<(Path Path, bool Keep)> _paths = new();
        private readonly List<(string EventName, Action<object?[]> Handler)> _autoBinds = new();
        private int _index;

        public Path Path { get; } = new();

        public int Index
        {
            get => _index;
            set
            {
                if (_index == value)
                    return;
                _index = value;
                Bind();
            }
        }

        protected virtual void Bind()
        {
        }

        protected virtual void BindOnStart()
        {
        }

        // The handler stays on Model.EventManager until this object is destroyed
        protected void AutoBind(string eventName, Action handler)
        {
            Action<object?[]> onEvent = _ => handler();
            Model.EventManager.Add(eventName, onEvent);
            _autoBinds.Add((eventName, onEvent));
        }

        protected void AddUpdate(Action<float> update) => _updates.Add(update);

        // A path played beside Path; one that doesn't keep is dropped once played
        protected Path CreateNewPath(bool keep)
        {
            var path = new Path();
            _paths.Add((path, keep));
            return path;
        }

        private void OnEnable() => Bind();

        private void Start() => BindOnStart();

        private void Update()
        {
            foreach (var update in _updates)
                update(Time.deltaTime);
            Path.Update(Time.deltaTime);
            foreach (var path in _paths.ToArray())
            {
                if (!path.Path.Update(Time.deltaTime) && !path.Keep)
                    _paths.Remove(path);
            }
        }

        private void OnDestroy()
        {
            foreach (var (eventName, handler) in _autoBinds)
                Model.EventManager.Remove(eventName, handler);
        }
    }
}
