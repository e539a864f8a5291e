// Plain stand-in for Unity's player loop: the lifecycle messages, coroutines, Invoke and deferred destruction, driven by StandIn.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        sealed class InvokeCall { public MonoBehaviour target; public string method; public float time, repeat; }

        internal static void Register(GameObject go) => objects.Add(go);
        internal static GameObject[] AllObjects() => objects.Where(o => !o.destroyed && !o.transform.root.gameObject.isAsset).ToArray();

        internal static void Reset()
        {
            foreach (GameObject go in objects.Where(g => !g.destroyed && g.transform.parent == null).ToArray()) DestroyNow(go);
            objects.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear();
        }

        // Messages
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (argCount < 0 || m.GetParameters().Length == argCount));
                if (found != null) break;
            }
            return methods[key] = found;
        }

        static object Run(Component c, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(c, args);
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void Call(Component c, string name)
        {
            MethodInfo m = Find(c.GetType(), name, 0);
            if (m != null) Run(c, m, null);
        }

        // Sends a message that may take one argument (OnCollisionEnter(Collision), SendMessage(name, value)).
        internal static bool CallMessage(Component c, string name, object arg)
        {
            MethodInfo m = Find(c.GetType(), name, 1);
            if (m != null && (arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))) { Run(c, m, new[] { arg }); return true; }
            m = Find(c.GetType(), name, 0);
            if (m != null) { Run(c, m, null); return true; }
            return false;
        }

        // Lifecycle
        internal static void Awaken(Component c)
        {
            if (c.awoken || !Object.Alive(c)) return;
            c.awoken = true;
            if (!(c is MonoBehaviour)) return;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && Object.Alive(c) && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void Activate(GameObject root)
        {
            if (root.activeInHierarchy) ActivationChanged(root, true);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!Object.Alive(c)) continue;
                if (nowActive)
                {
                    if (!c.awoken) Awaken(c);
                    else if (c is MonoBehaviour b && b.enabled) Call(c, "OnEnable");
                }
                else if (c is MonoBehaviour b && c.awoken)
                {
                    if (b.enabled) Call(c, "OnDisable");
                    StopCoroutine(b, null, null);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
        }

        static MonoBehaviour[] Running() =>
            AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(b => b.enabled && b.awoken && Object.Alive(b)).ToArray();

        static void RunStarts()
        {
            foreach (MonoBehaviour b in Running())
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Running())
                if (b.started && b.isActiveAndEnabled) Call(b, message);
        }

        // The animation update's IK pass (base layer): an enabled Animator calls OnAnimatorIK on the behaviours of its object.
        static void AnimatorIK()
        {
            foreach (MonoBehaviour b in Running())
                if (b.started && b.isActiveAndEnabled && b.GetComponent<Animator>() is Animator a && a.isActiveAndEnabled) CallMessage(b, "OnAnimatorIK", 0);
        }

        // The frame
        internal static void Step(float dt)
        {
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // dt is not clamped in this stub; Unity caps Time.deltaTime at Time.maximumDeltaTime,
            // which also bounds how many FixedUpdate steps one frame can run.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            StandIn.BeginFrame();
            SceneManagement.SceneManager.FinishPending();
            RunStarts();
            float frameTime = Time.time, frameDelta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && Time.fixedTime + Time.fixedDeltaTime <= frameTime + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                StandIn.PhysicsStep(Time.fixedDeltaTime);
                Resume(CoroutineWait.Fixed);
            }
            Time.time = frameTime;
            Time.deltaTime = frameDelta;
            RunStarts();
            Broadcast("Update");
            AI.NavMeshAgentDriver.StepAll(Time.deltaTime);
            Resume(CoroutineWait.Frame);
            RunInvokes();
            AnimatorIK();
            Broadcast("LateUpdate");
            GUI.labels.Clear();
            // OnGUI runs once a frame in this stub; Unity calls it several times a frame, for
            // layout, repaint and each input event.
            Broadcast("OnGUI");
            Resume(CoroutineWait.EndOfFrame);
            Screen.EndOfFrame();
            RunDestroys();
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner && (co == null && routine == null || c == co || c.routine == routine))
                {
                    c.done = true;
                    coroutines.Remove(c);
                }
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
                if (!more)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); }
                    continue;
                }
                object current = top.Current;
                co.waitFrame = Time.frameCount;
                switch (current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case WaitForSeconds w: co.wait = CoroutineWait.Seconds; co.waitUntil = Time.time + w.seconds; break;
                    case WaitForFixedUpdate _: co.wait = CoroutineWait.Fixed; break;
                    case WaitForEndOfFrame _: co.wait = CoroutineWait.EndOfFrame; break;
                    case Coroutine other: co.wait = CoroutineWait.Routine; co.waitingFor = other; break;
                    case AsyncOperation op: co.wait = CoroutineWait.Async; co.waitingFor = op; break;
                    default: co.wait = CoroutineWait.Frame; break;
                }
                return;
            }
        }

        static bool Ready(Coroutine co, CoroutineWait phase)
        {
            switch (co.wait)
            {
                case CoroutineWait.Fixed: return phase == CoroutineWait.Fixed;
                case CoroutineWait.EndOfFrame: return phase == CoroutineWait.EndOfFrame;
                case CoroutineWait.Seconds: return phase == CoroutineWait.Frame && Time.frameCount > co.waitFrame && Time.time >= co.waitUntil;
                case CoroutineWait.Routine: return phase == CoroutineWait.Frame && ((Coroutine)co.waitingFor).done;
                case CoroutineWait.Async: return phase == CoroutineWait.Frame && ((AsyncOperation)co.waitingFor).isDone;
                default: return phase == CoroutineWait.Frame && Time.frameCount > co.waitFrame;
            }
        }

        static void Resume(CoroutineWait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        // Invoke
        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) =>
            invokes.Add(new InvokeCall { target = target, method = method, time = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (!Object.Alive(call.target)) { invokes.Remove(call); continue; }
                if (Time.time < call.time || !invokes.Contains(call)) continue;
                if (call.repeat > 0f) call.time += call.repeat; else invokes.Remove(call);
                Call(call.target, call.method);
            }
        }

        // Destruction
        internal static void ScheduleDestroy(Object obj, float time) => pendingDestroys.Add(new KeyValuePair<Object, float>(obj, time));

        static void RunDestroys()
        {
            foreach (var pending in pendingDestroys.ToArray())
                if (Time.time >= pending.Value - 1e-5f)
                {
                    pendingDestroys.Remove(pending);
                    if (Object.Alive(pending.Key)) DestroyNow(pending.Key);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    bool wasActive = go.activeInHierarchy;
                    go.transform.parentTransform?.children.Remove(go.transform);
                    DestroyTree(go, wasActive);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    EndComponent(c, c.gameObject.activeInHierarchy);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToArray()) EndComponent(c, active);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject, active && child.gameObject.activeSelf);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void EndComponent(Component c, bool active)
        {
            if (!Object.Alive(c)) return;
            if (c is MonoBehaviour b && c.awoken)
            {
                if (active && b.enabled) Call(c, "OnDisable");
                Call(c, "OnDestroy");
                StopCoroutine(b, null, null);
                CancelInvoke(b, null);
            }
            c.destroyed = true;
        }
    }
}
