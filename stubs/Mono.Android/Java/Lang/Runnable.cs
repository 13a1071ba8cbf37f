// Stand-in for Mono.Android: java.lang.Runnable and the executor that runs it.
using System;

namespace Java.Lang
{
    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action _action;

        public Runnable(Action action)
        {
            _action = action;
        }

        public void Run()
        {
            _action?.Invoke();
        }
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Java.Lang.IRunnable command);
    }

    /// <summary>
    /// The main thread's executor: there is no separate UI thread here, so it runs the command at once.
    /// </summary>
    internal sealed class MainThreadExecutor : Java.Lang.Object, IExecutor
    {
        public static readonly MainThreadExecutor Instance = new MainThreadExecutor();

        public void Execute(Java.Lang.IRunnable command)
        {
            command?.Run();
        }
    }
}
