/*
 * Shows every entry raised through Logger.LogAdded in a list. For the selected entry it shows the
 * time, the message and the full exception chain in a side text box. The control subscribes to the
 * static event in its constructor and unsubscribes when it is disposed.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    public partial class LogControl : UserControl
    {
        #region Constructors and Destructors
        public LogControl()
        {
            InitializeComponent();

            // The detail pane starts hidden and opens the first time an entry carrying an
            // exception is selected; nothing collapses it again.
            splitContainer.Panel2Collapsed = true;
            Logger.LogAdded += LoggerLogAdded;
        }
        #endregion

        #region Methods

        private void LoggerLogAdded(object sender, LogAddedEventArgs e)
        {
            // Log calls can come from any thread; BeginInvoke queues the add on the UI thread
            // without blocking the logging code.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => this.AddMessage(e.LogMessage)));
                return;
            }

            AddMessage(e.LogMessage);
        }

        private void AddMessage(LogMessage logMessage)
        {
            listBoxLog.Items.Add(logMessage);
            // Scrolls the list so the newest entry is visible.
            listBoxLog.TopIndex = listBoxLog.Items.Count - 1;
        }

        private void ListBoxLogSelectedIndexChanged(object sender, EventArgs e)
        {
            LogMessage logMessage = listBoxLog.SelectedItem as LogMessage;

            if (logMessage != null && logMessage.Exception != null && splitContainer.Panel2Collapsed)
            {
                splitContainer.Panel2Collapsed = false;
            }

            textBoxDescription.Text = GetDescription(logMessage);
        }

        private string GetDescription(LogMessage message)
        {
            if (message == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("{0}\r\n", message.Time.ToString("HH:mm:ss.fff"));

            if (message.Message != null)
            {
                builder.AppendFormat("{0}\r\n", message.Message);
            }

            if (message.Exception != null)
            {
                AppendException(builder, message.Exception);
            }

            return builder.ToString();
        }

        private void AppendException(StringBuilder builder, Exception exception)
        {
            // Each level prints its message, type and stack trace and then recurses into the inner
            // exception, so a chain of three exceptions gives three blocks separated by Inner
            // Exception headings.
            builder.AppendFormat("{0}\r\n{1}\r\n{2}\r\n", exception.Message, exception.GetType(), exception.StackTrace);
            if (exception.InnerException != null)
            {
                builder.AppendFormat("\r\n\r\nInner Exception:\r\n\r\n");
                AppendException(builder, exception.InnerException);
            }
        }
        #endregion
    }
}
