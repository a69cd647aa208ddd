// The game's part that the tests share: a hoarding bug's body, with its model and its layer-14
// child, before HoarderBugAI is added.
using UnityEngine;

internal static class BugBody
{
    public static GameObject Build()
    {
        GameObject body = new GameObject("HoarderBug");
        GameObject model = new GameObject("Model"), scan = new GameObject("ScanNode") { layer = 14 };
        model.transform.SetParent(body.transform, false);
        scan.transform.SetParent(body.transform, false);
        model.AddComponent<SkinnedMeshRenderer>();
        scan.AddComponent<MeshRenderer>();
        return body;
    }
}
