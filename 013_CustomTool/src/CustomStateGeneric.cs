/*
 * Plain state component whose Enter, Execute and Exit raise matching Action callbacks, so
 * behaviour can be attached without subclassing; the data arguments are ignored here.
 */
using System;
using UnityEngine;

namespace Custom.Tool
{
    public class CustomStateGeneric : MonoBehaviour, ICustomStateGeneric
    {
        public virtual string GetStateName { get { return StateName; } }
        public const string StateName = "CustomStateGeneric";

        protected GameObject _parent;
        /// <summary>
        /// These callbacks are null until assigned and are skipped when null.
        /// </summary>
        public Action OnStateEnter;
        public Action OnStateExeute;
        public Action OnStateExit;

        [Header("Generic Settings")]
        [Tooltip("Toggle when debug mode on, and display debug logs")]
        [SerializeField]
        protected bool _isDebugMode = false;
        /// <summary>
        /// Stores the owner GameObject for use by subclasses.
        /// </summary>
        public virtual void Init(GameObject parent)
        {
            this._parent = parent;
        }
        public virtual void Enter(object dataObj)
        {
            this.OnStateEnter?.Invoke();
        }
        public virtual void Execute(object dataObj)
        {
            this.OnStateExeute?.Invoke();
        }
        public virtual void Exit(object dataObj)
        {
            this.OnStateExit?.Invoke();
        }
        public virtual void Dispose()
        {
        }
    }
}
