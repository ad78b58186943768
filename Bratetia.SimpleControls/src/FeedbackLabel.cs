using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Bratetia.Globalization;

using NSpring.Logging;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for FeedbackLabel.
	/// </summary>
	public class FeedbackLabel : System.Windows.Forms.Label
	{
		private System.ComponentModel.Container components;

		private MsgType msgType;
		private Color infoForeColor;
		private Color infoBackColor;
		private Exception exc;

		private Color errorForeColor = Color.DarkRed;
		private Color errorBackColor = Color.Gold;

		/// <summary>
		/// Types of message. This type indicates how the message is been
		/// showed on the control
		/// </summary>
		public enum MsgType 
		{
			INFO,
			ERROR,
			EXCEPTION
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// FeedbackLabel
			// 
			this.AutoSize = true;
			this.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.Cursor = System.Windows.Forms.Cursors.Help;
			this.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.FlatStyle= FlatStyle.Flat;
			this.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.Size = new System.Drawing.Size(82, 16);
			this.Text = "FeedbackLabel";
			this.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Click += new System.EventHandler(this.FeedbackLabel_Click);
			this.MouseEnter += new System.EventHandler(this.FeedbackLabel_MouseEnter);
		}

		/// <summary>
		/// Gets or sets the type of message showed on the control
		/// </summary>
		/// <remarks>
		///	This value is a flag that indicates how the message has 
		/// been showed for the control. For example, if the Exception
		/// flag is set, the control has a clickable message. When user
		/// click on the control, a exception form is showed.
		///</remarks>
		public MsgType TypeOfMessage
		{
			get
			{
				return msgType;
			}
			set
			{
				msgType = value;
			}		
		}		

		/// <summary>
		/// Gets or sets the exception associated to the message. It
		/// will be showed if a click is done on the control when the
		/// TypeOfMessage is EXCEPTION.
		/// </summary>
		public Exception Exception
		{
			get
			{
				return exc;
			}
			set
			{
				exc = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of <see cref="FeedbackLabel"></see> class.
		/// </summary>
		/// <seealso cref="Info"></seealso>
		/// <seealso cref="Error"></seealso>
		/// <seealso cref="Error(Exception)"></seealso>
		public FeedbackLabel()
		{
			InitializeComponent();
			// Init message control
			infoForeColor = this.ForeColor;
			infoBackColor = this.BackColor;
		}

		/// <summary>
		/// Shows an INFO message on the control
		/// </summary>
		/// <param name="msg">Message to display</param>
		public void Info(string msg)
		{
			Invoker.SetControlProperty(this, "Visible", true);					
			Invoker.SetControlProperty(this, "ForeColor", infoForeColor);
			Invoker.SetControlProperty(this, "BackColor", infoBackColor);
			// Clearing the exception means a later click only hides the label.
			Invoker.SetControlProperty(this, "Exception", null);
			// The text is translated and padded with one space on each side.
			Invoker.SetControlProperty(this, "Text", " " + Translator.T(msg) + " ");		
			Invoker.SetControlProperty(this, "TypeOfMessage", MsgType.INFO);
		}

		/// <summary>
		/// Shows an ERROR message on the control
		/// </summary>
		/// <param name="msg">Message to display</param>
		public void Error(string msg)
		{
			Invoker.SetControlProperty(this, "Visible", true);					
			Invoker.SetControlProperty(this, "ForeColor", errorForeColor);
			Invoker.SetControlProperty(this, "BackColor", errorBackColor);
			Invoker.SetControlProperty(this, "Exception", null);
			Invoker.SetControlProperty(this, "Text", " " + Translator.T(msg) + " ");		
			Invoker.SetControlProperty(this, "TypeOfMessage", MsgType.ERROR);

			// The error message is added to the log
			AppInfo.Log(Level.Exception, msg);
		
		}
		/// <summary>
		/// Shows an EXCEPTION message on the control. The message is 
		/// set with the message of the exception
		/// </summary>
		/// <seealso cref="Exception"></seealso>
		/// <param name="exc">Exception object</param>
		public void Error(Exception exc)
		{
			Invoker.SetControlProperty(this, "Visible", true);					
			Invoker.SetControlProperty(this, "ForeColor", errorForeColor);
			Invoker.SetControlProperty(this, "BackColor", errorBackColor);
			Invoker.SetControlProperty(this, "Exception", exc);
			// exc must not be null, because its Message is read here.
			Invoker.SetControlProperty(this, "Text", " " + Translator.T(exc.Message) + " ");
			Invoker.SetControlProperty(this, "TypeOfMessage", MsgType.EXCEPTION);

			// The exception is added to the log and notified
			AppInfo.Log(exc);
		}
		/// <summary>
		/// Clears the current message and hide the control
		/// </summary>
		public void Clear()
		{
			Invoker.SetControlProperty(this, "Visible", false);	
			Invoker.SetControlProperty(this, "Exception", null);
			// The colors and TypeOfMessage are kept; only visibility, exception and text are
			// reset.
			Invoker.SetControlProperty(this, "Text", " ");		
		}
		/// <summary>
		/// Gets if the message type is ERROR
		/// </summary>
		/// <returns></returns>
		public bool IsError()
		{
			// Returns false for EXCEPTION messages; only plain ERROR counts.
			return TypeOfMessage == MsgType.ERROR;
		}

		/// <summary>
		/// Handles the click on the control: shows the exception details
		/// when the message is an exception, then hides the control
		/// </summary>
		/// <param name="sender">Sender object of the event</param>
		/// <param name="e">Event parameter</param>
		private void FeedbackLabel_Click(object sender, System.EventArgs e)
		{
			// Details are shown only when both the type is EXCEPTION and an exception is stored.
			if (TypeOfMessage == MsgType.EXCEPTION && Exception != null)
			{
				ExceptionHandler.ShowException(Exception);
			}
			// Any click hides the label, whatever the message type.
			this.Hide();
		}		

		private void FeedbackLabel_MouseEnter(object sender, System.EventArgs e)
		{
			// The hand cursor signals that a click will show details; it is used only for
			// exceptions.
			if (TypeOfMessage == MsgType.EXCEPTION)
			{
				this.Cursor = Cursors.Hand;
			}
			else
			{
				this.Cursor = Cursors.Default;
			}
		}
	}
}
