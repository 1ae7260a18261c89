// Stands in for Windows.Foundation (IAsyncOperation, its completed handler and status, TypedEventHandler) and for
// System.WindowsRuntimeSystemExtensions (await on an IAsyncOperation), as the BLE bridge (001) calls them.
// Plain stand-in, part of the simulated adapter: an operation runs its work on the thread pool.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public enum AsyncStatus
    {
        Completed,
        Error
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    /// <summary>An operation of the stand-in: the work runs on the thread pool.</summary>
    internal class StandInOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> _task;
        private AsyncOperationCompletedHandler<TResult> _completed;

        internal StandInOperation(Func<TResult> work)
        {
            _task = Task.Run(work);
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return _completed; }
            set
            {
                _completed = value;
                _task.ContinueWith(t => value?.Invoke(this, t.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed));
            }
        }

        public TResult GetResults()
        {
            return _task.GetAwaiter().GetResult();
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
        {
            var done = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            source.Completed = (info, status) =>
            {
                try { done.SetResult(info.GetResults()); }
                catch (Exception e) { done.SetException(e); }
            };
            return done.Task.GetAwaiter();
        }
    }
}
