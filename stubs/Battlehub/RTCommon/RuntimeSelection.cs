// Stand-in for Battlehub.RTCommon.RuntimeSelection (Battlehub Runtime Editor): keeps the selection and reports what a change unselected.
using System.Linq;
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RuntimeSelection : IRuntimeSelection
    {
        Object[] m_Objects = new Object[0];

        public event RuntimeSelectionChanged SelectionChanged;

        public Object activeObject
        {
            get => m_Objects.Length > 0 ? m_Objects[0] : null;
            set => objects = value == null ? new Object[0] : new[] { value };
        }

        public GameObject activeGameObject
        {
            get => activeObject as GameObject;
            set => activeObject = value;
        }

        public Object[] objects
        {
            get => m_Objects;
            set
            {
                var next = value ?? new Object[0];
                if (next.SequenceEqual(m_Objects)) return;
                var unselected = m_Objects.Where(o => !next.Contains(o)).ToArray();
                m_Objects = next;
                SelectionChanged?.Invoke(unselected);
            }
        }

        public GameObject[] gameObjects => m_Objects.OfType<GameObject>().ToArray();

        public bool IsSelected(Object obj) => m_Objects.Contains(obj);
    }
}
