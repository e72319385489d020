// Working replacement of the RevitAsync library: runs async work and typed handlers in Revit's API context through external events.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;
using RevitAsync.Interfaces;

namespace RevitAsync
{
    public class RevitTask : IRevitTask
    {
        private static ExternalEvent? runEvent;
        private static readonly Queue<(Func<UIApplication, Task> function, TaskCompletionSource<bool> done)> runs =
            new Queue<(Func<UIApplication, Task>, TaskCompletionSource<bool>)>();

        private readonly Dictionary<Type, IExternalEventHandler> handlers = new Dictionary<Type, IExternalEventHandler>();

        /// <summary>Called once at start-up, while Revit hands out its controlled application.</summary>
        public static void Initialize(UIControlledApplication application)
        {
            runEvent = ExternalEvent.Create(new RunHandler());
        }

        /// <summary>Runs the function with the live UIApplication; the task ends when the whole function has.</summary>
        public static Task RunAsync(Func<UIApplication, Task> function)
        {
            if (runEvent == null) throw new InvalidOperationException("RevitTask.Initialize has not been called.");
            var done = new TaskCompletionSource<bool>();
            lock (runs) runs.Enqueue((function, done));
            runEvent.Raise();
            return done.Task;
        }

        /// <summary>Keeps the handler under its own type; RaiseNew runs a copy of it, and cannot run one never registered.</summary>
        public void Register<TParameter, TResult>(SyncGenericExternalEventHandler<TParameter, TResult> handler)
        {
            handlers[handler.GetType()] = handler;
        }

        public Task<TResult> RaiseNew<THandler, TParameter, TResult>(TParameter parameter)
            where THandler : SyncGenericExternalEventHandler<TParameter, TResult>
        {
            if (!handlers.TryGetValue(typeof(THandler), out var registered))
                throw new InvalidOperationException(typeof(THandler).Name + " has not been registered.");
            var handler = (THandler)((THandler)registered).Clone();
            return handler.Raise(parameter);
        }

        private class RunHandler : IExternalEventHandler
        {
            public void Execute(UIApplication app)
            {
                (Func<UIApplication, Task> function, TaskCompletionSource<bool> done) run;
                lock (runs) run = runs.Dequeue();
                Task task;
                try { task = run.function(app); }
                catch (Exception ex) { run.done.SetException(ex); return; }
                task.ContinueWith(t =>
                {
                    if (t.IsFaulted) run.done.SetException(t.Exception!.InnerExceptions);
                    else if (t.IsCanceled) run.done.SetCanceled();
                    else run.done.SetResult(true);
                }, TaskContinuationOptions.ExecuteSynchronously);
            }

            public string GetName() => nameof(RunAsync);
        }
    }
}

namespace RevitAsync.Interfaces
{
    public interface IRevitTask
    {
        void Register<TParameter, TResult>(SyncGenericExternalEventHandler<TParameter, TResult> handler);
        Task<TResult> RaiseNew<THandler, TParameter, TResult>(TParameter parameter)
            where THandler : SyncGenericExternalEventHandler<TParameter, TResult>;
    }
}

namespace RevitAsync.ExternalEvents
{
    /// <summary>A handler that takes a parameter, runs in Revit's API context and hands back a result.</summary>
    public abstract class SyncGenericExternalEventHandler<TParameter, TResult> : IExternalEventHandler
    {
        private TParameter parameter = default!;
        private TaskCompletionSource<TResult>? completion;

        public Guid Id { get; } = Guid.NewGuid();

        public abstract object Clone();
        public abstract string GetName();
        protected abstract TResult Handle(UIApplication uiapp, TParameter parameter);

        internal Task<TResult> Raise(TParameter parameter)
        {
            this.parameter = parameter;
            completion = new TaskCompletionSource<TResult>();
            ExternalEvent.Create(this).Raise();
            return completion.Task;
        }

        public void Execute(UIApplication app)
        {
            try { completion!.SetResult(Handle(app, parameter)); }
            catch (Exception ex) { completion!.SetException(ex); }
        }
    }
}
