using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms share one X display and Mono's toolkit: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
    /// <summary>A fresh folder for one test's files.</summary>
    public static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "me_tabbed_tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>What subMain.Main sets before the window starts.</summary>
    public static void StartAsWindow()
    {
        cglobal.mglobal = new mglobal();
        cglobal.cxmlini = new cxmlini();
    }

    /// <summary>
    /// Runs start, which opens a modal dialog, and acts on that dialog from a timer that ticks
    /// inside the dialog's message loop.
    /// </summary>
    public static void OnDialog(Action start, Action<Form> inDialog)
    {
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog != null)
                {
                    timer.Stop();
                    inDialog(dialog);
                }
            };
            timer.Start();
            start();
        }
    }

    /// <summary>A private member of a form, as the designer declared it.</summary>
    public static T Get<T>(object form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }
}
