// Stand-in for iTweenPath (iTween Path Editor): a named list of path nodes; GetPath answers the nodes of an enabled path by name.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    static readonly Dictionary<string, iTweenPath> s_Paths = new Dictionary<string, iTweenPath>();

    public string pathName = "";
    public List<Vector3> nodes = new List<Vector3>();
    public int nodeCount { get { return nodes.Count; } }

    void OnEnable()
    {
        if (!string.IsNullOrEmpty(pathName)) s_Paths[pathName.ToLower()] = this;
    }

    void OnDisable()
    {
        if (!string.IsNullOrEmpty(pathName) && s_Paths.TryGetValue(pathName.ToLower(), out var path) && path == this) s_Paths.Remove(pathName.ToLower());
    }

    public static Vector3[] GetPath(string requestedName)
    {
        if (requestedName != null && s_Paths.TryGetValue(requestedName.ToLower(), out var path) && path != null)
            return path.nodes.ToArray();
        Debug.Log("No path with that name (" + requestedName + ") exists! Are you sure you wrote it correctly?");
        return null;
    }
}
