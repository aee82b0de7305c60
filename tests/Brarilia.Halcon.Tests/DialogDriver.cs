using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Brarilia.Halcon.Tests
{
    /// <summary>
    /// Answers the modal dialogs a control opens, one step per dialog, as a user would: a timer on
    /// the UI thread finds the dialog on top and fills or clicks it.
    /// </summary>
    class DialogDriver : IDisposable
    {
        readonly Queue<Action<Form>> m_steps = new Queue<Action<Form>>();
        readonly Timer m_timer = new Timer { Interval = 50 };
        readonly HashSet<Form> m_known;

        public DialogDriver(params Action<Form>[] steps)
        {
            foreach (var step in steps)
                m_steps.Enqueue(step);
            m_known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            m_timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => !m_known.Contains(f) && f.Visible);
                if (top == null || m_steps.Count == 0)
                    return;
                m_known.Add(top);
                m_steps.Dequeue()(top);
            };
            m_timer.Start();
        }

        public bool Done => m_steps.Count == 0;

        public void Dispose() { m_timer.Dispose(); }

        static IEnumerable<Control> All(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static void Accept(Form dialog) => ((Button)dialog.AcceptButton).PerformClick();

        public static void Cancel(Form dialog) => ((Button)dialog.CancelButton).PerformClick();

        /// <summary>Types the path into a file dialog's name box and opens or saves it.</summary>
        public static Action<Form> File(string path) => dialog =>
        {
            All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            Accept(dialog);
        };

        /// <summary>Sets the numeric fields of a dialog in order, then presses OK or Cancel.</summary>
        public static Action<Form> Numbers(bool ok, params double[] values) => dialog =>
        {
            var fields = All(dialog).OfType<NumericUpDown>().OrderBy(f => f.Top).ToList();
            for (int i = 0; i < values.Length; i++)
                fields[i].Value = (decimal)values[i];
            if (ok)
                Accept(dialog);
            else
                Cancel(dialog);
        };
    }
}
