// Stand-in only (the engine has no such class): the player loop that the start and the tests drive.
// RunFrame advances Time, runs Start/Update/LateUpdate, the coroutines and the deferred destroys;
// LoadScene swaps the active scene as the engine does. Exceptions from messages are logged and kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> PendingDestroys = new List<Object>();
        private static readonly List<Exception> ReportedExceptions = new List<Exception>();
        private static int _nextSceneHandle = 2;

        internal static readonly Scene DontDestroyOnLoadScene = new Scene(1, "DontDestroyOnLoad");
        internal static Scene ActiveScene { get; private set; } = new Scene(_nextSceneHandle++, "Init");

        /// <summary>
        /// Runs after Update each frame, before the coroutines; hosts hang their own ticks here.
        /// </summary>
        public static event Action OnTick;

        public static IReadOnlyList<Exception> Exceptions => ReportedExceptions;

        internal static void Register(GameObject gameObject) => GameObjects.Add(gameObject);
        internal static void Unregister(GameObject gameObject) => GameObjects.Remove(gameObject);
        internal static void Register(Behaviour behaviour) => Behaviours.Add(behaviour);
        internal static void Unregister(Behaviour behaviour) => Behaviours.Remove(behaviour);
        internal static IEnumerable<GameObject> LiveGameObjects() => GameObjects.ToArray();

        internal static void QueueDestroy(Object obj)
        {
            if (obj != null && !PendingDestroys.Contains(obj)) PendingDestroys.Add(obj);
        }

        internal static void ReportException(Exception exception)
        {
            ReportedExceptions.Add(exception);
            Debug.LogException(exception);
        }

        internal static void StartCoroutine(Coroutine coroutine)
        {
            Coroutines.Add(coroutine);
            coroutine.Step();
        }

        public static void RunFrames(int count, float deltaTime = 1f / 90f)
        {
            for (var i = 0; i < count; i++) RunFrame(deltaTime);
        }

        public static void RunFrame(float deltaTime = 1f / 90f)
        {
            Time.Advance(deltaTime);

            foreach (var behaviour in Behaviours.ToArray())
            {
                if (!behaviour.isActiveAndEnabled || behaviour.gameObject.IsAsset) continue;
                if (!behaviour.Started)
                {
                    behaviour.Started = true;
                    behaviour.SendLifecycleMessage("Start");
                }
                if (behaviour.isActiveAndEnabled) behaviour.SendLifecycleMessage("Update");
            }

            Invoke(OnTick);
            ResumeCoroutines(WaitKind.NextFrame);

            foreach (var behaviour in Behaviours.ToArray())
            {
                if (behaviour.Started && behaviour.isActiveAndEnabled) behaviour.SendLifecycleMessage("LateUpdate");
            }

            FlushDestroys();
            ResumeCoroutines(WaitKind.EndOfFrame);
            FlushDestroys();
        }

        private static void Invoke(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception exception)
            {
                ReportException(exception);
            }
        }

        private static void ResumeCoroutines(WaitKind kind)
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (coroutine.IsReady(kind)) coroutine.Step();
            }
            Coroutines.RemoveAll(coroutine => coroutine.IsDone);
        }

        private static void FlushDestroys()
        {
            while (PendingDestroys.Count > 0)
            {
                var obj = PendingDestroys[0];
                PendingDestroys.RemoveAt(0);
                if (obj != null) obj.DestroyNow();
            }
        }

        /// <summary>
        /// Destroys the active scene's roots (but not those kept by DontDestroyOnLoad), then makes a
        /// new scene active and raises SceneManager.activeSceneChanged.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            var previous = ActiveScene;
            foreach (var root in previous.GetRootGameObjects()) root.DestroyNow();
            FlushDestroys();
            ActiveScene = new Scene(_nextSceneHandle++, sceneName);
            SceneManager.RaiseActiveSceneChanged(previous, ActiveScene);
        }

        internal static GameObject[] RootsOf(Scene scene) =>
            GameObjects.Where(gameObject => gameObject.transform.parent == null && gameObject.scene == scene).ToArray();
    }

    internal enum WaitKind
    {
        NextFrame,
        EndOfFrame
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingFor;
        private float _resumeTime;
        private int _yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool IsDone { get; private set; }

        internal void Stop() => IsDone = true;

        internal bool IsReady(WaitKind kind)
        {
            if (IsDone) return false;
            switch (_waitingFor)
            {
                case WaitForEndOfFrame _:
                    return kind == WaitKind.EndOfFrame;
                case WaitForSeconds _:
                    return kind == WaitKind.NextFrame && Time.time >= _resumeTime;
                case Coroutine inner:
                    return kind == WaitKind.NextFrame && inner.IsDone;
                case CustomYieldInstruction custom:
                    return kind == WaitKind.NextFrame && !custom.keepWaiting;
                default:
                    return kind == WaitKind.NextFrame && Time.frameCount > _yieldFrame;
            }
        }

        internal void Step()
        {
            while (!IsDone)
            {
                if (_owner == null)
                {
                    IsDone = true;
                    return;
                }

                var routine = _stack.Peek();
                bool moved;
                try
                {
                    moved = routine.MoveNext();
                }
                catch (Exception exception)
                {
                    IsDone = true;
                    EngineLoop.ReportException(exception);
                    return;
                }

                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) IsDone = true;
                    continue;
                }

                _waitingFor = routine.Current;
                _yieldFrame = Time.frameCount;
                if (_waitingFor is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                if (_waitingFor is WaitForSeconds wait) _resumeTime = Time.time + wait.Seconds;
                return;
            }
        }
    }

    public class YieldInstruction {}

    public sealed class WaitForEndOfFrame : YieldInstruction {}

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() {}
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity takes realtimeSinceStartup from the wall clock, so it keeps moving within and
        /// between frames. Here it grows only by each frame's delta, in step with time.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            frameCount++;
            deltaTime = delta;
            // This stub has no timeScale, so deltaTime and unscaledDeltaTime always hold the same
            // value. In Unity, timeScale scales deltaTime but not unscaledDeltaTime.
            unscaledDeltaTime = delta;
            time += delta;
            realtimeSinceStartup += delta;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// This writes the exception to the standard error stream. Unity sends it to the player or
        /// editor log and the console instead.
        /// </summary>
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
