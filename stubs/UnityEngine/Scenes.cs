// Stand-in for the Unity engine (not the real engine): SceneManager, loading a scene's layout prefab from Resources "Scenes/<name>".
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The load happens at the end of the current frame; the operation is done from then on.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            EngineHost.sceneLoads.Add(op);
            return op;
        }

        // Destroys every root object not marked DontDestroyOnLoad, then the layout prefab's children become the scene's roots.
        internal static void Load(AsyncOperation op)
        {
            var layout = Resources.Load<GameObject>("Scenes/" + op.sceneName);
            if (layout == null) Debug.LogError($"Scene '{op.sceneName}' couldn't be loaded: no layout prefab Resources/Scenes/{op.sceneName}");
            // Unlike Unity, which returns null, an unknown scene still clears the old roots.
            foreach (var go in EngineHost.SceneObjects().Where(g => g.transform.parentT == null && !g.dontDestroyOnLoad).ToList())
                EngineHost.DestroyNow(go);
            if (layout != null)
            {
                var sources = layout.transform.children.Select(t => t.gameObject).ToList();
                var roots = Serializer.CloneTree(sources, null, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                foreach (var root in roots) EngineHost.Activate(root);
            }
            op.isDone = true;
        }
    }
}
