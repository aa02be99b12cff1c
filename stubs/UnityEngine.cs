// Stand-in for the Unity engine: game objects, behaviours found by method name, coroutines, and a
// frame loop that the host steps. No rendering.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z)
    {
        public override string ToString() => $"({x}, {y}, {z})";
    }

    // A blank placeholder: no art, only the name.
    public class Sprite
    {
        public string name = "";
    }

    public class GameObject
    {
        public string name;
        private readonly List<MonoBehaviour> _components = new();

        public GameObject(string name) => this.name = name;

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            _components.Add(component);
            Engine.Live.Add(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T? GetComponent<T>() where T : MonoBehaviour => _components.OfType<T>().FirstOrDefault();

        public void Destroy()
        {
            foreach (var component in _components)
            {
                Engine.Live.Remove(component);
                Engine.Call(component, "OnDestroy");
            }
            _components.Clear();
        }
    }

    public class MonoBehaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.Resume()) Engine.Coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => Engine.Coroutines.Remove(coroutine);
    }

    public class Coroutine
    {
        private readonly IEnumerator _routine;
        internal float Wait;

        internal Coroutine(IEnumerator routine) => _routine = routine;

        // Runs the routine to its next yield; false once it has ended.
        internal bool Resume()
        {
            if (!_routine.MoveNext()) return false;
            Wait = (_routine.Current as WaitForSeconds)?.Seconds ?? 0;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Live = new();
        internal static readonly List<Coroutine> Coroutines = new();

        // One frame: every live behaviour's Update, then every coroutine whose wait is over.
        public static void Step(float deltaTime)
        {
            foreach (var behaviour in Live.ToArray()) Call(behaviour, "Update");
            foreach (var coroutine in Coroutines.ToArray())
            {
                coroutine.Wait -= deltaTime;
                if (coroutine.Wait <= 0 && !coroutine.Resume()) Coroutines.Remove(coroutine);
            }
        }

        // Awake, Update and OnDestroy may be private: the engine finds them by name.
        internal static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }
}
