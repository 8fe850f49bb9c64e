// Test driver for Sv2Updater's window: runs the program's own Program.Main (from Sv2Updater.exe in this folder) on a
// UI thread, then plays one scenario on its controls and prints what the window shows, one "key=value" a line.
// The process ends the way the program ends it (Environment.Exit), so its exit code is the program's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

static class UiDriver
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    static Form form;
    static readonly IntPtr display = XOpenDisplay(null);

    static int Main(string[] args)
    {
        Assembly program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sv2Updater.exe"));
        MethodInfo main = program.GetType("Sv2Updater.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        Thread ui = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();

        form = Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FirmwareUpdaterUI"), "window");
        // Rows appear once the detection worker runs; it clears detectionRunning when every board is checked. With no
        // board found the Update button reads Close instead.
        Wait(() => (Rows().Count > 0 || On(() => Control("buttonUpdate").Text) == "Close") && !Field<bool>("detectionRunning"), "detection");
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
                // select ID:PART...: clicks PART (a control of the row) of the board ID, then Update, then Close.
                PrintSelection();
                foreach (string[] click in args.Skip(1).Select(a => a.Split(':')))
                {
                    Control row = Rows().First(r => Get<string>(r, "Identifier") == click[0]);
                    Click((Control)row.GetType().GetField(click[1], Any).GetValue(row));
                    PrintSelection();
                }
                Click(Control("buttonUpdate"));
                Wait(() => On(() => !Field<bool>("updateInProgress") && Control("buttonUpdate").Text == "Close"), "update end");
                goto case "close";
            case "close":
                Thread.Sleep(500);
                PrintSelection();
                Console.Out.Flush();
                // Close ends the process with the program's exit code; a click that does nothing leaves it open.
                Click(Control("buttonUpdate"));
                Thread.Sleep(5000);
                Print("still open", "True");
                Console.Out.Flush();
                Environment.Exit(98);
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

    static void PrintSelection()
    {
        Print("selection", On(() => Control("labelStatus").Text + "|" + Control("buttonUpdate").Text + "|enabled=" + Control("buttonUpdate").Enabled));
    }

    [DllImport("libX11.so.6")]
    static extern IntPtr XOpenDisplay(string name);
    [DllImport("libX11.so.6")]
    static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, long mask, IntPtr xevent);
    [DllImport("libX11.so.6")]
    static extern int XFlush(IntPtr display);

    /// <summary>A left click as the X server delivers it: ButtonPress and ButtonRelease on the control's own window,
    /// sent from a connection of our own, so that the program's event loop turns them into its mouse messages.</summary>
    static void Click(Control control)
    {
        IntPtr window = On(() => control.Handle), e = Marshal.AllocHGlobal(192);
        foreach (int type in new[] { 4, 5 })
        {
            Marshal.Copy(new byte[192], 0, e, 192);
            Marshal.WriteInt32(e, 0, type);                       // XButtonEvent: type, ..., window at 32, time at 56,
            Marshal.WriteInt64(e, 32, window.ToInt64());          // x and y at 64, 68, button at 84, same_screen at 88
            Marshal.WriteInt64(e, 56, Environment.TickCount & int.MaxValue);
            Marshal.WriteInt32(e, 64, 3);
            Marshal.WriteInt32(e, 68, 3);
            Marshal.WriteInt32(e, 84, 1);
            Marshal.WriteInt32(e, 88, 1);
            XSendEvent(display, window, false, type == 4 ? 1L << 2 : 1L << 3, e);
        }
        XFlush(display);
        Marshal.FreeHGlobal(e);
        // Past the double-click time, and for the selection poller (100 ms) to follow.
        Thread.Sleep(800);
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
