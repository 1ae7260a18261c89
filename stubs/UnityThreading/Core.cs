// Stand-in for the Unity Thread Helper library (namespace UnityThreading): worker threads
// (ThreadBase/ActionThread) and the main-thread Dispatcher with its Task / Task<T>; UnityThreadHelper
// is in UnityThreadHelper.cs.
// Working replacement. A Dispatch made on the main thread (UnityStandIn.Player.IsMainThread) runs at
// once, so Wait() there never deadlocks; one made on another thread is queued and runs on the main
// thread at the start of the next frame (the player's FrameStarting hook calls ProcessTasks).
// Aborting a thread cannot kill it on .NET: it sets ShouldStop and interrupts any sleep or wait.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityThreading
{
    public class Task
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private volatile bool hasEnded;
        private readonly Action action;

        internal Task(Action action)
        {
            this.action = action;
        }

        internal Task()
        {
        }

        public bool HasEnded { get { return hasEnded; } }

        internal void Run()
        {
            try
            {
                Execute();
            }
            catch (Exception e)
            {
                Dispatcher.ReportException(e);
            }
            finally
            {
                hasEnded = true;
                done.Set();
            }
        }

        internal virtual void Execute()
        {
            action();
        }

        // Blocks until the task has run on the main thread.
        public void Wait()
        {
            done.WaitOne();
        }

        internal bool WaitUntil(float seconds)
        {
            int ms = seconds <= 0f ? 0 : (int)Math.Ceiling(seconds * 1000f);
            return done.WaitOne(ms);
        }
    }

    public class Task<T> : Task
    {
        private readonly Func<T> func;
        private T result;

        internal Task(Func<T> func)
        {
            this.func = func;
        }

        internal override void Execute()
        {
            result = func();
        }

        // The value the function returned, waiting for it first; default(T) if it threw.
        public T Result
        {
            get
            {
                base.Wait();
                return result;
            }
        }

        public new T Wait()
        {
            base.Wait();
            return result;
        }

        // Waits at most the given time; the result, or default(T) if the task has not run yet.
        public T WaitForSeconds(float seconds)
        {
            return WaitUntil(seconds) ? result : default(T);
        }
    }

    public class Dispatcher
    {
        private readonly ConcurrentQueue<Task> queue = new ConcurrentQueue<Task>();

        // An exception thrown by a dispatched task or a helper thread is logged, as Unity does.
        internal static void ReportException(Exception e)
        {
            try { UnityEngine.Debug.LogException(e); } catch { }
        }

        internal Dispatcher()
        {
            UnityStandIn.Player.FrameStarting += ProcessTasks;
        }

        public Task Dispatch(Action action)
        {
            return Enqueue(new Task(action));
        }

        public Task<T> Dispatch<T>(Func<T> function)
        {
            return (Task<T>)Enqueue(new Task<T>(function));
        }

        private Task Enqueue(Task task)
        {
            if (UnityStandIn.Player.IsMainThread) task.Run();
            else queue.Enqueue(task);
            return task;
        }

        // Runs every queued task on the calling thread (the main thread).
        private void ProcessTasks()
        {
            Task task;
            while (queue.TryDequeue(out task))
            {
                task.Run();
            }
        }
    }

    public abstract class ThreadBase
    {
        [ThreadStatic]
        private static ThreadBase current;

        private readonly Thread thread;
        private volatile bool shouldStop;
        private int started;

        internal ThreadBase()
        {
            thread = new Thread(Body);
            thread.IsBackground = true;
        }

        // The helper thread the caller runs on, or null on any other thread.
        public static ThreadBase CurrentThread { get { return current; } }

        public bool ShouldStop { get { return shouldStop; } }

        public bool IsAlive { get { return thread.IsAlive; } }

        public ThreadPriority Priority
        {
            get { return thread.Priority; }
            set { thread.Priority = value; }
        }

        public void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 1) return;
            shouldStop = false;
            thread.Start();
        }

        // Asks the thread to stop (ShouldStop) and returns without waiting.
        public void Exit()
        {
            shouldStop = true;
        }

        // Asks the thread to stop and breaks it out of any sleep or wait it is blocked in.
        public void Abort()
        {
            shouldStop = true;
            if (thread.IsAlive && Thread.CurrentThread != thread) thread.Interrupt();
        }

        // Asks the thread to stop, gives it the time to end by itself, then aborts it.
        public void AbortWaitForSeconds(float seconds = 0f)
        {
            shouldStop = true;
            if (!thread.IsAlive || Thread.CurrentThread == thread) return;
            int ms = seconds <= 0f ? 0 : (int)Math.Ceiling(seconds * 1000f);
            if (!thread.Join(ms)) Abort();
        }

        private void Body()
        {
            current = this;
            try
            {
                Do();
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception e)
            {
                Dispatcher.ReportException(e);
            }
            finally
            {
                current = null;
            }
        }

        internal abstract void Do();
    }

    public sealed class ActionThread : ThreadBase
    {
        private readonly Action<ActionThread> action;

        internal ActionThread(Action<ActionThread> action, bool autoStartThread)
        {
            this.action = action;
            if (autoStartThread) Start();
        }

        internal override void Do()
        {
            action(this);
        }
    }
}
