// Stand-in for the engine's player loop, which the host calls: Unity has no such class. Each frame of
// 0.02 s calls Start once, then FixedUpdate and Update (found by name, private too), resumes coroutines,
// moves NavMeshAgents, advances tweens, carries out timed Destroys, releases pressed keys and carries
// out a requested scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float Step = .02f;
        internal static int frame;
        internal static double now;
        internal static bool loaded;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(GameObject obj, double at)> doomed = new List<(GameObject, double)>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, double at, int frame)> routines = new List<(MonoBehaviour, IEnumerator, double, int)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Frame()
        {
            frame++;
            now = frame * (double)Step;
            // Every frame here lasts exactly 0.02 s, unlike Unity, where Time.deltaTime follows
            // real frame time.
            Time.deltaTime = Step;
            List<MonoBehaviour> behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started).ToList())
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it as
                // many times as fixed steps fit into the elapsed time, possibly zero.
                Call(behaviour, "FixedUpdate");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            foreach (var waiting in routines.ToList())
            {
                if (waiting.frame < frame && waiting.at <= now + 1e-6 && routines.Remove(waiting) && !waiting.owner.gameObject.destroyed)
                {
                    Resume(waiting.owner, waiting.routine);
                }
            }
            foreach (NavMeshAgent agent in objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<NavMeshAgent>()).Where(a => a != null).ToList())
            {
                agent.Step(Step);
            }
            Tweener.Advance(Step);
            foreach (var due in doomed.Where(d => d.at <= now + 1e-6).ToList())
            {
                doomed.Remove(due);
                Remove(due.obj);
            }
            Input.Release();
            SceneManager.Load();
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                {
                    routines.Add((owner, routine, now + ((routine.Current as WaitForSeconds)?.seconds ?? 0f), frame));
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        static void Call(MonoBehaviour behaviour, string name)
        {
            if (!behaviour.enabled || behaviour.gameObject.destroyed || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            Type type = behaviour.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        static void Remove(GameObject obj)
        {
            obj.destroyed = true;
            objects.Remove(obj);
            foreach (Transform child in obj.transform.children.ToList())
            {
                Remove(child.gameObject);
            }
            obj.transform.SetParent(null);
        }

        /// <summary>
        /// A load destroys the old scene's objects, its coroutines, timers and tweens; assets stay.
        /// </summary>
        internal static void Unload()
        {
            loaded = true;
            objects.ForEach(o => o.destroyed = true);
            objects.Clear();
            routines.Clear();
            doomed.Clear();
            Tweener.all.Clear();
        }
    }
}
