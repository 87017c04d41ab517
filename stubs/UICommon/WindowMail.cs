// Stand-in for the mail window of the maker's common-UI library: a subject and a message, sent
// through the user's mail program (mailto:).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ElraRel
{
    public class WindowMail : Window
    {
        public WindowMail(string version)
        {
            Title = "Mail";
            Width = 420;
            Height = 320;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(10);
            TextBox subject = new TextBox { Text = UICommon.applicationName + " " + version };
            TextBox message = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            Button send = new Button { Content = "Envoyer", Width = 90, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Right };
            send.Click += (sender, e) =>
            {
                UICommon.openUrl("mailto:?subject=" + Uri.EscapeDataString(subject.Text) + "&body=" + Uri.EscapeDataString(message.Text));
                Close();
            };
            DockPanel.SetDock(subject, Dock.Top);
            DockPanel.SetDock(send, Dock.Bottom);
            panel.Children.Add(subject);
            panel.Children.Add(send);
            panel.Children.Add(message);
            Content = panel;
        }
    }
}
