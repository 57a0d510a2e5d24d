// Stand-in device: the phone's main (UI) thread. One queue of work (posts, delayed posts, timers)
// that the program runs between commands until the app is idle. It is MAUI's dispatcher (for every
// thread, as there is one UI thread), MainThread's implementation and the main thread's
// SynchronizationContext, so awaits on the main thread come back to it.
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace StandIn;

sealed class Looper : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly Thread thread = Thread.CurrentThread;
    readonly Queue<Action> ready = new();
    readonly List<(long Due, Action Run, bool Repeats)> later = new();
    readonly Stopwatch clock = Stopwatch.StartNew();
    long posts, timers = System.Threading.Timer.ActiveCount;
    int operations;

    /// <summary>True while the app waits for the user (a dialog or popup is open).</summary>
    public Func<bool> WaitingForUser = () => false;

    public bool IsDispatchRequired => Thread.CurrentThread != thread;
    public bool Dispatch(Action action) => Post(action, 0, false);
    public bool DispatchDelayed(TimeSpan delay, Action action) => Post(action, (long)delay.TotalMilliseconds, false);
    public IDispatcherTimer CreateTimer() => new DeviceTimer(this);
    public IDispatcher GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state), 0, false);
    public override void Send(SendOrPostCallback d, object state)
    {
        if (!IsDispatchRequired) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(() => { try { d(state); } finally { done.Set(); } }, 0, false);
        done.Wait();
    }
    public override SynchronizationContext CreateCopy() => this;
    // async void methods started on the main thread count here until they end.
    public override void OperationStarted() => Interlocked.Increment(ref operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    public bool Post(Action run, long delayMs, bool repeats)
    {
        lock (ready)
        {
            if (delayMs <= 0) ready.Enqueue(run);
            else later.Add((clock.ElapsedMilliseconds + delayMs, run, repeats));
            posts++;
            Monitor.PulseAll(ready);
        }
        return true;
    }

    bool RunOne()
    {
        Action run = null;
        lock (ready)
        {
            for (int i = 0; i < later.Count; i++)
                if (later[i].Due <= clock.ElapsedMilliseconds) { ready.Enqueue(later[i].Run); later.RemoveAt(i--); }
            if (ready.Count > 0) { run = ready.Dequeue(); posts++; }
        }
        if (run == null) return false;
        try { run(); }
        catch (Exception e) { Phone.Say("[device] unhandled exception on the main thread: " + e); }
        return true;
    }

    /// <summary>
    /// Runs the queue for at least the given time, then until the app is idle: nothing queued, no
    /// thread-pool work, no pending timer, delayed post or async-void handler on the main thread
    /// (unless the app waits for the user), and a short quiet spell. Nothing for 3 s, or 20 s past
    /// the wait, also ends it.
    /// </summary>
    public void Run(double seconds)
    {
        long start = clock.ElapsedMilliseconds, until = start + (long)(seconds * 1000), quietFrom = start, mark = -1;
        while (true)
        {
            while (RunOne()) { }
            long now = clock.ElapsedMilliseconds, activity;
            bool pending;
            lock (ready)
            {
                activity = posts + ThreadPool.CompletedWorkItemCount;
                pending = later.Exists(l => !l.Repeats);
            }
            if (activity != mark) { mark = activity; quietFrom = now; }
            ThreadPool.GetAvailableThreads(out int free, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            pending |= ThreadPool.PendingWorkItemCount > 0 || free < max || System.Threading.Timer.ActiveCount > timers
                || operations > 0 && !WaitingForUser();
            long quiet = now - quietFrom;
            if (now >= until && (quiet >= 50 && !pending || quiet >= 3000 || now - until >= 20000)) break;
            lock (ready) if (ready.Count == 0) Monitor.Wait(ready, 10);
        }
        timers = System.Threading.Timer.ActiveCount;
    }

    /// <summary>A dispatcher timer: its ticks are posts to the main thread.</summary>
    sealed class DeviceTimer(Looper looper) : IDispatcherTimer
    {
        int generation;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;
        public void Start() { if (!IsRunning) { IsRunning = true; Schedule(++generation); } }
        public void Stop() { IsRunning = false; generation++; }
        void Schedule(int g) => looper.Post(() =>
        {
            if (g != generation) return;
            if (IsRepeating) Schedule(g); else Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }, Math.Max(1, (long)Interval.TotalMilliseconds), IsRepeating);
    }
}
