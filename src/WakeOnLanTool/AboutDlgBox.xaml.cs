/*
 * Shows the About dialog as a child of the main window. OK closes it by setting DialogResult. The
 * more-tools text acts as a link: the cursor becomes a hand while over it, and a click opens a web
 * page chosen by the main window's language setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WakeOnLanTool
{
    /// <summary>
    /// Dialogfeld "Info..."
    /// </summary>
    public partial class AboutDlgBox : Window
    {
        public AboutDlgBox()
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        private void TextBlockMoreTools_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void TextBlockMoreTools_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        private void TextBlockMoreTools_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The cast assumes the application's main window is a MainWindow. The German page
            // opens only when the language is exactly "german"; the comparison is case-sensitive.
            if (((MainWindow)Application.Current.MainWindow).WakeOnLanTool_Language == "german")
            {
                System.Diagnostics.Process.Start("http://de.more-tools.example");
            }
            else
            {
                System.Diagnostics.Process.Start("http://www.more-tools.example");
            }
        }

    }
}
