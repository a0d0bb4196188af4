// Stand-in for UnityEngine.EventSystems.BaseInputModule (Unity UI): an input module on the EventSystem's object; the EventSystem picks one and has it process each frame.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();

        public virtual bool IsModuleSupported() { return true; }

        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }

        public virtual void ActivateModule() { }

        public virtual void DeactivateModule() { }

        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}
