// Stand-in for the NineRays report designer's actions (the designer is not served).
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NineRays.Reporting.Windows.Forms
{
    public class ExecutingEventArgs : EventArgs
    {
        /// <summary>Set by a handler that did the work, so the action's own work is skipped.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// A designer command bound to menu items. Perform raises Executing; unless a handler set
    /// Handled, the action's own work runs; then Execute is raised.
    /// </summary>
    public class Action
    {
        public delegate void ExecutingEventHandler(object sender, ExecutingEventArgs e);

        private readonly System.Action work;
        private readonly List<MenuItem> items = new List<MenuItem>();
        private bool isChecked;

        public Action(string name, System.Action work)
        {
            Name = name;
            this.work = work;
        }

        public string Name { get; private set; }

        public event ExecutingEventHandler Executing;

        public event EventHandler Execute;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                foreach (MenuItem item in items) item.Checked = value;
            }
        }

        public void BindControl(object control)
        {
            var item = control as MenuItem;
            if (item != null)
            {
                items.Add(item);
                item.Checked = isChecked;
                item.Click += (s, e) => Perform();
                return;
            }
            var toolItem = control as ToolStripItem;
            if (toolItem != null) toolItem.Click += (s, e) => Perform();
        }

        public void Perform()
        {
            var args = new ExecutingEventArgs();
            Executing?.Invoke(this, args);
            if (!args.Handled) work?.Invoke();
            Execute?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Actions by name; a name not known yet gives a new action that does nothing of its own.</summary>
    public class ActionCollection
    {
        private readonly Dictionary<string, Action> actions = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        public Action this[string name]
        {
            get
            {
                Action action;
                if (!actions.TryGetValue(name, out action))
                    actions[name] = action = new Action(name, null);
                return action;
            }
        }

        public void Add(Action action)
        {
            actions[action.Name] = action;
        }
    }
}
