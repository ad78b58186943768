using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.GuiConfiguration;
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.WinApp {

    // Represents the interface that application's UI exposes to the outer world.
    public interface IFormMain {

        // Gets the UI instance.
        Form MainForm { get; }

        // Gets the collection of windows opened in MDI mode.
        Form[] Children { get; }

        // Gets the application behavior objec - everything that is non-UI, customizable and business/product
        // dependent.
        GuiAppBehavior AppBehavior { get; }

        // Notifies that the processing has been cancelled initially by one of client commands.
        event EventHandler NotificationCancelled;

        // Sets the icon of application main window.
        void SetIcon(Icon icon);

        // Activates the main application window.
        void Activate();

        // Closes.
        void Close();

        // Arranges icons.
        void ArrangeIcons();

        /// <summary>
        /// Tiles MDI children so each sits offset from the one before, as with the standard cascade
        /// layout of an MDI form.
        /// </summary>
        void LayoutCascade();

        /// <summary>
        /// Tiles the MDI children in horizontal bands, one above another.
        /// </summary>
        void LayoutHorizontal();

        /// <summary>
        /// Tiles the MDI children in vertical columns, side by side.
        /// </summary>
        void LayoutVertical();
             
        // Displays the 'busy' sign.
        void BeginLengthlyOperation(string str);
        
        // Hides the 'busy' sign.
        void EndLengthlyOperation();

        // Displays the given message.
        void SetStatusMessage(string str);

        // Displays the selection info.
        void DisplaySelectionInfo(Selection selection);
    }
}
