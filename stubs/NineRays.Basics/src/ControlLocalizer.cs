// Stand-in for the NineRays basics library's control localizer (the library is not served).
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NineRays.Basics.Localization
{
    /// <summary>
    /// Raises Localize once the control's window is created, so the form sets its texts through
    /// GetString. The stand-in carries no translation tables: every key gives its default text.
    /// </summary>
    public class ControlLocalizer : Component
    {
        private Control control;

        public ControlLocalizer()
        {
        }

        public ControlLocalizer(IContainer container)
        {
            container?.Add(this);
        }

        public event EventHandler Localize;

        public string Section { get; set; }

        public Control Control
        {
            get { return control; }
            set
            {
                if (control != null) control.HandleCreated -= ControlHandleCreated;
                control = value;
                if (control != null)
                {
                    if (control.IsHandleCreated) OnLocalize();
                    else control.HandleCreated += ControlHandleCreated;
                }
            }
        }

        public string GetString(string key, string defaultText)
        {
            return defaultText;
        }

        private void ControlHandleCreated(object sender, EventArgs e)
        {
            OnLocalize();
        }

        protected virtual void OnLocalize()
        {
            Localize?.Invoke(this, EventArgs.Empty);
        }
    }
}
