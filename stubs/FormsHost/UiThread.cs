// Stands in for the phone's main (UI) thread: one thread runs every UI action, timer tick and
// async continuation in turn, as the platform's main looper does, and tells when the app has
// nothing left to do (so the screen is printed once a command has had its effect).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace FormsHost
{
    class UiThread : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int running, asyncVoids, requests;
        long lastWork;

        // Async void methods that wait for an answer from the user (a dialog on screen).
        public int Waiting;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "phone-ui" };
            thread.Start();
            DiagnosticListener.AllListeners.Subscribe(this);
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref running);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[app error] " + e);
                }
                lastWork = Environment.TickCount64;
                Interlocked.Decrement(ref running);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override void OperationStarted() => Interlocked.Increment(ref asyncVoids);

        public override void OperationCompleted() => Interlocked.Decrement(ref asyncVoids);

        public override SynchronizationContext CreateCopy() => this;

        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent)
                return f();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        // Waits until nothing is queued or running, no web request is out and every async void
        // method has ended or waits for the user, for a quiet moment; at most maxMs.
        public void WaitIdle(int maxMs)
        {
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < maxMs)
            {
                Thread.Sleep(20);
                bool busy = queue.Count > 0 || running > 0 || requests > 0 || asyncVoids > Waiting;
                if (!busy && Environment.TickCount64 - lastWork >= 150)
                    return;
            }
        }

        // HttpClient reports each request's start and end here.
        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request")
                Interlocked.Increment(ref requests);
            else if (e.Key == "System.Net.Http.Response")
            {
                Interlocked.Decrement(ref requests);
                lastWork = Environment.TickCount64;
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
