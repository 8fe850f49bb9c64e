// Test driver for Sv2Updater's window: runs the program's own Program.Main (from Sv2Updater.exe in this folder) on a
// UI thread, then plays one scenario on its controls and prints what the window shows, one "key=value" a line.
// The process ends the way the program ends it (Environment.Exit), so its exit code is the program's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

static class UiDriver
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    static Form form;

    static int Main(string[] args)
    {
        Assembly program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sv2Updater.exe"));
        MethodInfo main = program.GetType("Sv2Updater.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        Thread ui = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();

        form = Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FirmwareUpdaterUI"), "window");
        // Rows appear once the detection worker runs; it clears detectionRunning when every board is checked.
        Wait(() => Rows().Count > 0 && !Field<bool>("detectionRunning"), "detection");
        Thread.Sleep(500);

        switch (args[0])
        {
            case "list":
                Print("title", On(() => form.Text));
                foreach (string name in new[] { "buttonUpdate", "buttonAbort", "buttonShowHideLog", "labelSerialNumberColumn", "labelVersionColumn", "labelStatusColumn", "labelStatus" })
                    Print(name, On(() => Control(name).Text));
                PrintRows();
                break;
            case "select":
                Print("label", On(() => Control("labelStatus").Text));
                foreach (string identifier in args.Skip(1))
                {
                    Control row = Rows().First(r => Get<string>(r, "Identifier") == identifier);
                    On(() => row.GetType().GetMethod("progressBar_Click", Any).Invoke(row, new object[] { row, EventArgs.Empty }));
                    Thread.Sleep(600);
                    Print("label", On(() => Control("labelStatus").Text));
                }
                PrintRows();
                break;
            case "update":
                On(() => ((Button)Control("buttonUpdate")).PerformClick());
                Wait(() => On(() => !Field<bool>("updateInProgress") && Control("buttonUpdate").Text == "Close"), "update end");
                Thread.Sleep(500);
                PrintRows();
                break;
            case "cancel":
                On(() => ((Button)Control("buttonUpdate")).PerformClick());
                Wait(() => Field<bool>("updateInProgress"), "update start");
                foreach (string answer in new[] { "Cancel", "OK" })
                {
                    form.BeginInvoke(new MethodInvoker(() => ((Button)Control("buttonAbort")).PerformClick()));
                    Form box = Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form), "confirmation");
                    Print("confirmation", On(() => string.Join(" ", box.Controls.OfType<Button>().Select(c => c.Text))));
                    Print("answer", answer);
                    box.BeginInvoke(new MethodInvoker(() => box.Controls.OfType<Button>().First(b => b.Text == answer).PerformClick()));
                    Wait(() => !Application.OpenForms.Cast<Form>().Contains(box), "confirmation closed");
                    Thread.Sleep(300);
                    Print("still open", "True");
                }
                break;
            case "log":
                for (int i = 0; i < 2; i++)
                {
                    Print("height", On(() => form.Height).ToString());
                    Print("log button", On(() => Control("buttonShowHideLog").Text));
                    // The Designer keeps this button hidden (Visible = false), so its Click handler is called directly.
                    On(() => form.GetType().GetMethod("buttonShowHideLog_Click", Any).Invoke(form, new object[] { form, EventArgs.Empty }));
                }
                Print("height", On(() => form.Height).ToString());
                Print("log button", On(() => Control("buttonShowHideLog").Text));
                Print("log lines", On(() => ((ListBox)Control("listBoxLog")).Items.Count).ToString());
                break;
        }
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    static void PrintRows()
    {
        foreach (Control row in Rows())
        {
            Control status = (Control)row.GetType().GetField("labelUpdateStatus", Any).GetValue(row);
            object indicator = Get<object>(row, "ProgressIndicator");
            Print("row", On(() => string.Join("|", Get<string>(row, "Identifier"), Get<string>(row, "Version"),
                status.Visible ? status.Text : "", "selected=" + Get<bool>(row, "IsSelected"),
                "progress=" + (indicator == null ? 0 : Get<int>(indicator, "PercentComplete")))));
        }
    }

    static List<Control> Rows()
    {
        return On(() => Control("flowLayoutPanelDeviceList").Controls.Cast<Control>().ToList());
    }

    static Control Control(string name)
    {
        return (Control)form.GetType().GetField(name, Any).GetValue(form);
    }

    static T Field<T>(string name)
    {
        return (T)form.GetType().GetField(name, Any).GetValue(form);
    }

    static T Get<T>(object target, string property)
    {
        return (T)target.GetType().GetProperty(property, Any).GetValue(target);
    }

    static T On<T>(Func<T> read)
    {
        return (T)form.Invoke(read);
    }

    static void On(Action action)
    {
        form.Invoke(action);
    }

    static T Wait<T>(Func<T> probe, string what)
    {
        DateTime end = DateTime.Now.AddSeconds(60);
        while (DateTime.Now < end)
        {
            try
            {
                T value = probe();
                if (!EqualityComparer<T>.Default.Equals(value, default(T)))
                    return value;
            }
            catch (Exception)
            {
            }
            Thread.Sleep(100);
        }
        Console.WriteLine("timeout=" + what);
        Console.Out.Flush();
        Environment.Exit(99);
        return default(T);
    }

    static void Print(string key, string value)
    {
        Console.WriteLine(key + "=" + value);
    }
}
