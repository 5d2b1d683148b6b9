using System.Reflection;
using Timer = System.Windows.Forms.Timer;

namespace WelnoTix.Tests;

/// <summary>
/// Drives real forms as a user does: pumps the message loop until a condition holds, and answers
/// message boxes (which would block a test), keeping their texts.
/// </summary>
internal static class Ui
{
    public static readonly List<string> Messages = [];
    public static DialogResult Answer = DialogResult.OK;
    private static Timer? _timer;

    public static void Reset(DialogResult answer = DialogResult.OK)
    {
        Messages.Clear();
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
    }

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

    /// <summary>A designer field of a form.</summary>
    public static T Get<T>(object owner, string name)
        => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    public static object? Call(object owner, string name, params object[] args)
        => owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(owner, args);
}
