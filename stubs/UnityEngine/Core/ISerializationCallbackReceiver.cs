// Stand-in for UnityEngine.ISerializationCallbackReceiver (Unity engine): called around the copy that Instantiate makes.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
