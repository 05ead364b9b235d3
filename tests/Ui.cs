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

        public static void Click(Form form, string strip, string button)
        {
            Find<ToolStrip>(form, strip).Items[button].PerformClick();
            Application.DoEvents();
        }
    }
}
