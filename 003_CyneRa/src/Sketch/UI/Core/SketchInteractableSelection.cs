/*
 * Keeps the set of selected interactable elements in one shared, lazily created instance. The set
 * ignores duplicates. Count and HasSelection first purge entries that Unity reports as destroyed;
 * the other queries do not.
 */
using System.Collections.Generic;
using System.Linq;
using Sketch.UI.ContextWheel;

namespace Sketch.UI.Core
{
    public class SketchInteractableSelection
    {
        /// <summary>
        /// A HashSet does not enumerate in insertion order, so the "first" match in
        /// TryGetFirstOfType can be any matching element.
        /// </summary>
        private readonly HashSet<SketchInteractableElement> _selectedObjects = new HashSet<SketchInteractableElement>();

        private static SketchInteractableSelection _instance;
        public static SketchInteractableSelection Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SketchInteractableSelection();
                }

                return _instance;
            }
        }

        public int Count
        {
            get
            {
                RemoveNulls();
                return _selectedObjects.Count;
            }
        }

        public bool HasSelection
        {
            get
            {
                RemoveNulls();
                return _selectedObjects.Count > 0;
            }
        }

        /// <summary>
        /// Returns a copy, so callers may change the selection while iterating.
        /// </summary>
        public IEnumerable<SketchInteractableElement> SelectedObjects => _selectedObjects.ToList();

        public bool TryGetFirstOfType<T>(out T result) where T : SketchInteractableElement
        {
            result = _selectedObjects.FirstOrDefault(x => x is T) as T;
            return result != null;
        }

        public List<T> AllOfType<T>() where T : SketchInteractableElement
        {
            return _selectedObjects.OfType<T>().ToList();
        }

        public bool HasObject(SketchInteractableElement selectableObject)
        {
            return _selectedObjects.Contains(selectableObject);
        }

        public void ClearSelection()
        {
            _selectedObjects.Clear();
        }

        public void RemoveNulls()
        {
            _selectedObjects.RemoveWhere(x => x == null);
        }

        /// <summary>
        /// Items that are not in the set are ignored.
        /// </summary>
        public void DeselectRange(IEnumerable<SketchInteractableElement> objectsToRemove)
        {
            foreach (var item in objectsToRemove)
            {
                _selectedObjects.Remove(item);
            }
        }

        /// <summary>
        /// Adds each item once; items that are already selected stay as they are.
        /// </summary>
        public void AddToSelection(IEnumerable<SketchInteractableElement> objectsToBeSelected)
        {
            _selectedObjects.UnionWith(objectsToBeSelected);
        }
    }
}
