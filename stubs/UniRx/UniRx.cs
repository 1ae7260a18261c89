// Stand-in for UniRx (namespace UniRx, with the UniRx.Triggers and UniRx.Operators namespaces the game
// imports): the members BLEBridge.cs and ANT/BLEPlus.cs call, Observable.Timer, Observable.WhenAll,
// ObserveOnMainThread, Subscribe and AddTo, on the BCL IObservable<T>.
// Working replacement. Main-thread work (a Timer's tick, what ObserveOnMainThread passes on) runs at the
// start of a frame from the player's FrameStarting hook; a Timer counts Time.time, as a main-thread
// scheduler does. AddTo disposes the subscription at the first frame after its component is destroyed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace UniRx
{
    // What WhenAll emits: a value that carries nothing.
    public struct Unit
    {
    }

    // The main-thread side: work posted from any thread, timers and AddTo watches, run each frame.
    internal static class MainThreadLoop
    {
        private sealed class Timer
        {
            public float dueAt;
            public Action tick;
            public Func<bool> cancelled;
        }

        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly List<Timer> timers = new List<Timer>();
        private static readonly List<KeyValuePair<Component, IDisposable>> watches = new List<KeyValuePair<Component, IDisposable>>();

        static MainThreadLoop()
        {
            UnityStandIn.Player.FrameStarting += RunFrame;
        }

        internal static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        // The timer is set up on the main thread at the next frame, from then on due after dueTime.
        internal static void AddTimer(TimeSpan dueTime, Action tick, Func<bool> cancelled)
        {
            Post(() =>
            {
                Timer t = new Timer();
                t.dueAt = Time.time + (float)Math.Max(0.0, dueTime.TotalSeconds);
                t.tick = tick;
                t.cancelled = cancelled;
                timers.Add(t);
            });
        }

        internal static void Watch(Component component, IDisposable disposable)
        {
            Post(() => watches.Add(new KeyValuePair<Component, IDisposable>(component, disposable)));
        }

        private static void RunFrame()
        {
            Action a;
            int count = posted.Count;
            while (count-- > 0 && posted.TryDequeue(out a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            float now = Time.time;
            foreach (Timer t in timers.ToArray())
            {
                if (t.cancelled())
                {
                    timers.Remove(t);
                }
                else if (now >= t.dueAt)
                {
                    timers.Remove(t);
                    try { t.tick(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            for (int i = watches.Count - 1; i >= 0; i--)
            {
                if (watches[i].Key == null)
                {
                    IDisposable d = watches[i].Value;
                    watches.RemoveAt(i);
                    d.Dispose();
                }
            }
        }
    }

    internal sealed class Subscription : IDisposable
    {
        private int disposed;
        private readonly Action onDispose;

        internal Subscription(Action onDispose)
        {
            this.onDispose = onDispose;
        }

        internal bool IsDisposed { get { return Volatile.Read(ref disposed) == 1; } }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) == 0 && onDispose != null) onDispose();
        }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        internal AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            this.subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return subscribe(observer);
        }
    }

    internal sealed class ActionObserver<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        internal Subscription subscription;

        internal ActionObserver(Action<T> onNext)
        {
            this.onNext = onNext;
        }

        public void OnNext(T value)
        {
            if (subscription == null || !subscription.IsDisposed) onNext(value);
        }

        // As in UniRx, an error with no handler is thrown.
        public void OnError(Exception error)
        {
            throw error;
        }

        public void OnCompleted()
        {
        }
    }

    public static partial class Observable
    {
        // Emits 0 once on the main thread after dueTime, then completes.
        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return new AnonymousObservable<long>(observer =>
            {
                Subscription s = new Subscription(null);
                MainThreadLoop.AddTimer(dueTime, () =>
                {
                    observer.OnNext(0L);
                    observer.OnCompleted();
                }, () => s.IsDisposed);
                return s;
            });
        }

        // Emits one Unit when every source has completed (at once when there is none), then completes.
        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources)
        {
            return new AnonymousObservable<Unit>(observer =>
            {
                if (sources == null || sources.Length == 0)
                {
                    observer.OnNext(default(Unit));
                    observer.OnCompleted();
                    return new Subscription(null);
                }
                int remaining = sources.Length;
                int failed = 0;
                List<IDisposable> inner = new List<IDisposable>();
                foreach (IObservable<Unit> source in sources)
                {
                    inner.Add(source.Subscribe(new RelayObserver<Unit>(
                        _ => { },
                        e => { if (Interlocked.Exchange(ref failed, 1) == 0) observer.OnError(e); },
                        () =>
                        {
                            if (Interlocked.Decrement(ref remaining) == 0 && Volatile.Read(ref failed) == 0)
                            {
                                observer.OnNext(default(Unit));
                                observer.OnCompleted();
                            }
                        })));
                }
                return new Subscription(() => { foreach (IDisposable d in inner) d.Dispose(); });
            });
        }

        // Passes every notification on to the main thread, at the start of the next frame.
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
        {
            return new AnonymousObservable<T>(observer =>
            {
                Subscription s = null;
                IDisposable upstream = null;
                s = new Subscription(() => { if (upstream != null) upstream.Dispose(); });
                upstream = source.Subscribe(new RelayObserver<T>(
                    v => MainThreadLoop.Post(() => { if (!s.IsDisposed) observer.OnNext(v); }),
                    e => MainThreadLoop.Post(() => { if (!s.IsDisposed) observer.OnError(e); }),
                    () => MainThreadLoop.Post(() => { if (!s.IsDisposed) observer.OnCompleted(); })));
                return s;
            });
        }
    }

    internal sealed class RelayObserver<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;

        internal RelayObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) { onNext(value); }

        public void OnError(Exception error) { onError(error); }

        public void OnCompleted() { onCompleted(); }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            ActionObserver<T> observer = new ActionObserver<T>(onNext);
            IDisposable upstream = source.Subscribe(observer);
            observer.subscription = new Subscription(() => upstream.Dispose());
            return observer.subscription;
        }
    }

    public static class DisposableExtensions
    {
        // Disposes the subscription when the component's GameObject is destroyed.
        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                disposable.Dispose();
                return disposable;
            }
            MainThreadLoop.Watch(gameObjectComponent, disposable);
            return disposable;
        }
    }
}

namespace UniRx.Triggers
{
    // Imported by the game with nothing used; a namespace of another assembly needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}

namespace UniRx.Operators
{
    // Imported by the game with nothing used; a namespace of another assembly needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}
