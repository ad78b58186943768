/*
 * Base for adapters that tie a WinForms control to a command. It holds the command and a keyboard
 * shortcut split into a key code and modifier flags, and it provides empty change callbacks for
 * subclasses to override. When a CommandUI becomes active and has a cursor, it passes that cursor
 * to the command manager.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.CommandSupport
{
    using System.Drawing;
    using System.Windows.Forms;
    using ZenlaVo.Common.DinaMap.CommandSupport;

    public abstract class CommandListener : ICommandListener
    {
        private Shortcut shortcut;
        public ICommand Command { get; private set; }
        public Keys ShortcutKeyCode { get; private set; }
        public Keys ShortcutKeyModifiers { get; private set; }

        public Shortcut Shortcut
        {
            get { return shortcut; }
            set { SetShortcut(value); }
        }

        protected CommandListener(ICommand command)
        {
            Command = command;
            // Going through the property runs SetShortcut, but the field already defaults to
            // Shortcut.None, so the early return leaves both key properties at Keys.None.
            Shortcut = Shortcut.None;
        }

        /// <summary>
        /// Only CommandUI commands carry a cursor; for any other command type this does nothing.
        /// </summary>
        public void SetCursor(Cursor cursor)
        {
            var commandUI = Command as CommandUI;
            if (commandUI != null)
                commandUI.Cursor = cursor;
        }

        public virtual void StateChanged(ICommand cmd)
        {
            var commandUI = cmd as CommandUI;
            if (commandUI == null)
                return;

            // The cast assumes a CommandUI's manager is a CommandManagerUI; any other manager type
            // throws InvalidCastException here.
            if (cmd.State == CommandState.Active &&
                commandUI.Cursor != null)
            {
                var cmdManagerUI =
                    (CommandManagerUI)commandUI.CommandManager;
                cmdManagerUI.ChangedCursor(commandUI.Cursor);
            }
        }

        public virtual void EnabledChanged(ICommand cmd)
        {
        }

        public virtual void VisibleChanged(ICommand cmd)
        {
        }

        public virtual void CheckedChanged(ICommand cmd)
        {
        }

        public virtual void ToolTipTextChanged(ICommand cmd)
        {
        }

        protected static Cursor GetCursorFromImage(Image image)
        {
            if (image == null)
                return null;
            // The image is drawn at the origin of a 16x16 bitmap, so anything past 16 pixels is
            // cut off, and the bitmap's icon handle becomes the cursor.
            using (var bmp = new Bitmap(16, 16))
            using (
                System.Drawing.
                    Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
            {
                gfx.DrawImage(image, 0, 0);
                return new Cursor(bmp.GetHicon());
            }
        }

        private void SetShortcut(Shortcut value)
        {
            // Assigning the current value is ignored, so the key properties are recomputed only on
            // a real change.
            if (shortcut == value)
                return;

            shortcut = value;
            ShortcutKeyModifiers = Keys.None;
            ShortcutKeyCode = Keys.None;
            if (shortcut == Shortcut.None)
                return;
            // Example: Shortcut.CtrlS equals Keys.Control | Keys.S, so the KeyCode mask leaves
            // Keys.S and the modifier mask leaves Keys.Control.
            var keys = (int)shortcut & ((int)Keys.KeyCode);
            var modifiers = (int)shortcut & (int)Keys.Modifiers;
            ShortcutKeyCode = (Keys)keys;
            if ((modifiers & (int)Keys.Shift) != 0)
                ShortcutKeyModifiers |= Keys.Shift;
            if ((modifiers & (int)Keys.Control) != 0)
                ShortcutKeyModifiers |= Keys.Control;
            if ((modifiers & (int)Keys.Alt) != 0)
                ShortcutKeyModifiers |= Keys.Alt;
        }
    }
}
