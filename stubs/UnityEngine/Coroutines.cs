// Stand-in for the Unity engine: coroutines, Invoke/InvokeRepeating scheduling, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is offered here; Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get; internal set; }
    }

    // A running coroutine: a stack of nested iterators and what the top one waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitFor;
        int waitFrame;
        internal bool done;

        Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs at once up to the first yield, as Unity does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            co.Advance();
            if (!co.done)
                running.Add(co);
            return co;
        }

        // yield null (or anything unknown) resumes next frame; Coroutine/WWW/AsyncOperation once done.
        // A WWW is waited for here, so a download completes within one frame of game time.
        bool Ready
        {
            get
            {
                if (Time.frameCount <= waitFrame)
                    return false;
                if (waitFor is Coroutine c)
                    return c.done;
                if (waitFor is WWW w)
                    return w.WaitDone();
                if (waitFor is AsyncOperation op)
                    return op.isDone;
                return true;
            }
        }

        void Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitFor = top.Current;
                waitFrame = Time.frameCount;
                return;
            }
            done = true;
            foreach (Coroutine waiter in running.ToArray())
                if (waiter.waitFor == this && !waiter.done && Time.frameCount > waiter.waitFrame)
                    waiter.Advance();
        }

        internal static void Tick()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy)
                    co.done = true;
                else if (!co.done && co.Ready)
                    co.Advance();
            }
            running.RemoveAll(c => c.done);
        }
    }

    internal sealed class Invocation
    {
        internal static readonly List<Invocation> all = new List<Invocation>();
        internal MonoBehaviour owner;
        internal string method;
        double at;
        float repeat;

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            if (Engine.FindMethod(owner.GetType(), method) == null)
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
            else
                all.Add(new Invocation { owner = owner, method = method, at = Engine.time + delay, repeat = repeat });
        }

        internal static void Tick()
        {
            foreach (Invocation i in all.ToArray())
            {
                while (i.at <= Engine.time && !i.owner.destroyed && all.Contains(i))
                {
                    if (i.repeat > 0f)
                        i.at += i.repeat;
                    else
                        all.Remove(i);
                    Engine.Message(i.owner, i.method);
                }
            }
            all.RemoveAll(i => i.owner.destroyed);
        }
    }
}
