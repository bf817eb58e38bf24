// Stand-in for Akavache's IObservable<T> results: a small awaitable over a Task<T> that supports the ways the project
// consumes them: `await x`, `await x.GetAwaiter()` (the awaiter is awaitable again and returns itself, like Rx's
// AsyncSubject<T>) and `await x.ConfigureAwait(false)`. GetAwaiter is an instance method, so awaiting works in files
// without `using System.Reactive.Linq`. The operation behind it has already started when it is returned.
// An await on it never goes on inline: it resumes later through the caller's context (the thread pool if none), as an
// Akavache result arrives through its scheduler; e.g. MvvmCross runs Prepare after a Start that awaits the cache.
using System;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Akavache
{
    public sealed class CacheResult<T>
    {
        private readonly Task<T> _task;

        internal CacheResult(Task<T> task)
        {
            _task = task;
        }

        public CacheAwaiter<T> GetAwaiter()
        {
            return new CacheAwaiter<T>(_task);
        }

        public ConfiguredTaskAwaitable<T> ConfigureAwait(bool continueOnCapturedContext)
        {
            return _task.ConfigureAwait(continueOnCapturedContext);
        }
    }

    public readonly struct CacheAwaiter<T> : ICriticalNotifyCompletion
    {
        private readonly Task<T> _task;

        internal CacheAwaiter(Task<T> task)
        {
            _task = task;
        }

        public bool IsCompleted => false;

        public CacheAwaiter<T> GetAwaiter()
        {
            return this;
        }

        public T GetResult()
        {
            return _task.GetAwaiter().GetResult();
        }

        public void OnCompleted(Action continuation)
        {
            _task.GetAwaiter().OnCompleted(continuation);
        }

        public void UnsafeOnCompleted(Action continuation)
        {
            _task.GetAwaiter().UnsafeOnCompleted(continuation);
        }
    }

    internal static class CacheResult
    {
        public static CacheResult<T> From<T>(Task<T> task)
        {
            return new CacheResult<T>(task);
        }

        public static CacheResult<Unit> Done()
        {
            return new CacheResult<Unit>(Task.FromResult(Unit.Default));
        }

        public static CacheResult<T> Failed<T>(Exception error)
        {
            return new CacheResult<T>(Task.FromException<T>(error));
        }
    }
}
