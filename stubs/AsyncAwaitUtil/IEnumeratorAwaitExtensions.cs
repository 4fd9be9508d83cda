// Stand-in for AsyncAwaitUtil's IEnumeratorAwaitExtensions (not the real package): awaiters for
// Unity's yield instructions that resume on the main thread as the engine stand-in runs frames.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Awaiting a yield instruction hands the continuation and a readiness check to
/// EngineHost.WhenReady. IsCompleted is always false, so even a finished AsyncOperation never
/// continues synchronously.
/// </summary>
public static class IEnumeratorAwaitExtensions
{
    public static SimpleAwaiter<WaitForSeconds> GetAwaiter(this WaitForSeconds instruction)
    {
        float end = Time.time + instruction.m_Seconds;
        return new SimpleAwaiter<WaitForSeconds>(() => Time.time >= end - 1e-5f, instruction, EngineHost.CoroutineWait.Frame);
    }

    public static SimpleAwaiter<WaitForFixedUpdate> GetAwaiter(this WaitForFixedUpdate instruction) =>
        new SimpleAwaiter<WaitForFixedUpdate>(() => true, instruction, EngineHost.CoroutineWait.FixedUpdate);

    public static SimpleAwaiter<AsyncOperation> GetAwaiter(this AsyncOperation instruction) =>
        new SimpleAwaiter<AsyncOperation>(() => instruction.isDone, instruction, EngineHost.CoroutineWait.Frame);

    public sealed class SimpleAwaiter<T> : INotifyCompletion
    {
        private readonly Func<bool> m_ready;
        private readonly T m_result;
        private readonly EngineHost.CoroutineWait m_kind;

        public SimpleAwaiter(Func<bool> ready, T result, EngineHost.CoroutineWait kind)
        {
            m_ready = ready;
            m_result = result;
            m_kind = kind;
        }

        public bool IsCompleted => false;
        public T GetResult() => m_result;
        public void OnCompleted(Action continuation) => EngineHost.WhenReady(m_ready, continuation, m_kind);
    }
}
