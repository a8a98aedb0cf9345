/*
 * Shows each message from the static GraphicalLogger as a 'Topic: Message' line in a text box;
 * each control instance subscribes in its constructor.
 */
using FantasticMesh;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FantasticModeler
{
    /// <summary>
    /// Interaction logic for LogConsole.xaml
    /// </summary>
    public partial class LogConsole : UserControl
    {
        public LogConsole()
        {
            InitializeComponent();
            this.ConsoleTextBox.ForceCursor = true;
            GraphicalLogger.LogEvent += GraphicalLogger_LogEvent;
        }

        private void GraphicalLogger_LogEvent(object sender, LoggerArgs e)
        {
            ConsoleTextBox.Text += e.Topic + ": " + e.Message;
            ConsoleTextBox.Text += Environment.NewLine;
            // Moving the caret to the end and scrolling to the last line keeps the newest entry in
            // view.
            ConsoleTextBox.CaretIndex = ConsoleTextBox.Text.Length;
            if (ConsoleTextBox.LineCount > 1) ConsoleTextBox.ScrollToLine(ConsoleTextBox.LineCount - 1);
        }
    }
}
