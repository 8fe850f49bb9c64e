using System;
using System.Windows.Forms;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// Borderless form whose handle backs a native video window; OnWindowChanged tells of every
    /// move or resize the user makes.
    /// </summary>
    public class FormNativeWindow : Form
    {
        public FormNativeWindow()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
        }

        public event EventHandler OnWindowChanged;

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            OnWindowChanged?.Invoke(this, e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            OnWindowChanged?.Invoke(this, e);
        }
    }
}
