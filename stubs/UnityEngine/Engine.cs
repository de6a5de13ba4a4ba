// Stand-in for the Unity engine's player loop and scene loading, for the host (the example start
// and the tests) to drive: the host names a builder for each scene, loads one and runs frames.
// Not the engine; it does what the game's scripts need of it and no more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string activeScene, pendingScene;
        public static bool quit;

        public static IEnumerable<GameObject> Objects => objects;

        // Takes an object and its children out of the running scene: an asset to copy, as a prefab is.
        public static GameObject Prefab(GameObject prefab) {
            objects.Remove(prefab);
            foreach (Transform child in prefab.transform) Prefab(child.gameObject);
            return prefab;
        }

        // One frame: Start for behaviours not yet started, triggers, Update, then coroutines. Objects
        // made during the frame wait for the next one; a scene load happens at its end.
        public static void Frame() {
            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.isActiveAndEnabled)) {
                b.started = true;
                if (b.Call("Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            Physics2D.Simulate();
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && b.isActiveAndEnabled)) {
                b.Call("Update");
            }
            foreach (Coroutine c in coroutines.ToList()) c.Resume();
            coroutines.RemoveAll(c => c.done);
            Time.frameCount++;
            Input.Clear();
            if (pendingScene != null) Load(pendingScene);
        }

        // Drops every object of the old scene, with their coroutines, and builds the new one.
        public static void Load(string scene) {
            activeScene = scene;
            pendingScene = null;
            objects.Clear();
            coroutines.Clear();
            scenes[scene]();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Runs at once up to its first yield, then each frame after the one it yielded in: null waits a
    // frame, WaitForSeconds its time, a Coroutine until that one ends, and an IEnumerator runs
    // nested.
    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private int frame;
        private float until;
        private Coroutine waitFor;
        internal bool done;

        internal Coroutine(IEnumerator routine) {
            stack.Push(routine);
            Step();
        }

        internal void Resume() {
            if (done || frame == Time.frameCount || Time.time < until || (waitFor != null && !waitFor.done)) return;
            Step();
        }

        private void Step() {
            while (stack.Count > 0) {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested) {
                    stack.Push(nested);
                    continue;
                }
                frame = Time.frameCount;
                until = top.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                waitFor = top.Current as Coroutine;
                return;
            }
            done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
