using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>What the tests do to the programs' forms as a user would: press a tool button, find a control, run a handler.</summary>
    static class Ui
    {
        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static T Field<T>(object target, string name)
        {
            Type type = target.GetType();
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null) type = type.BaseType;
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        // Answers the next file dialog with a path, as typed into its file name box; offered gets the name the box showed.
        public static void OnFileDialog(string path, Action<string> offered = null)
        {
            Timer timer = new Timer { Interval = 300, Enabled = true };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
                if (form == null) return;
                timer.Dispose();
                ComboBox box = Field<ComboBox>(Field<FileDialog>(form, "owner"), "fileNameComboBox");
                offered?.Invoke(box.Text);
                box.Text = path;
                Field<Button>(Field<FileDialog>(form, "owner"), "openSaveButton").PerformClick();
            };
        }

        public static void Click(Form form, string strip, string button)
        {
            Find<ToolStrip>(form, strip).Items[button].PerformClick();
            Application.DoEvents();
        }
    }
}
