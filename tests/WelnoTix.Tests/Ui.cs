using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Timer = System.Windows.Forms.Timer;

namespace WelnoTix.Tests;

/// <summary>
/// Drives real forms as a user does: pumps the message loop until a condition holds, and answers
/// message boxes (which would block a test), keeping their texts. All of it runs on one thread,
/// since Mono's WinForms posts every async continuation to the thread that used it first.
/// </summary>
internal static class Ui
{
    public static readonly List<string> Messages = [];
    public static DialogResult Answer = DialogResult.OK;
    /// <summary>What async void handlers threw: Windows would crash on it, Mono's WinForms drops it.</summary>
    public static readonly List<Exception> Crashes = [];
    private static Timer? _timer;
    private static readonly BlockingCollection<Action> Work = [];
    private static readonly Thread Thread = StartThread();

    private static Thread StartThread()
    {
        var thread = new Thread(() => { foreach (var action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return thread;
    }

    /// <summary>Runs a test body on the UI thread and waits for it.</summary>
    public static void Run(Action body)
    {
        if (Thread.CurrentThread == Ui.Thread)
        {
            body();
            return;
        }
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            try { body(); }
            catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
            finally { done.Set(); }
        });
        done.Wait();
        error?.Throw();
    }

    public static void Reset(DialogResult answer = DialogResult.OK) => Run(() =>
    {
        Messages.Clear();
        Crashes.Clear();
        Answer = answer;
        if (_timer is not null) return;
        _timer = new Timer { Interval = 50 };
        _timer.Tick += (_, _) =>
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
            {
                Messages.Add(string.Join(" | ", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box))));
                box.DialogResult = Answer;
            }
        };
        _timer.Start();
    });

    public static void Pump(Func<bool> until, int seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!until())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("The form did not reach the expected state.");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Waits for a call off the UI thread, whose context would wait for the blocked loop.</summary>
    public static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

    /// <summary>Handlers started after this call put what they throw into <see cref="Crashes"/>. Mono's WinForms
    /// installs its own context with each new control, so this comes after the forms are made.</summary>
    public static void CatchCrashes()
        => SynchronizationContext.SetSynchronizationContext(new CrashContext(SynchronizationContext.Current!));

    /// <summary>A designer field of a form.</summary>
    public static T Get<T>(object owner, string name)
        => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    public static object? Call(object owner, string name, params object[] args)
        => owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(owner, args);

    private sealed class CrashContext(SynchronizationContext inner) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object? state)
            => inner.Post(_ => { try { callback(state); } catch (Exception ex) { Crashes.Add(ex); } }, null);

        public override void Send(SendOrPostCallback callback, object? state) => inner.Send(callback, state);

        public override SynchronizationContext CreateCopy() => this;
    }
}
