/*
 * Builds a centred, always-on-top message window of 450 by 220. messageBoxHtml sets the title and
 * shows the HTML body in a WebBrowser, coloured by kind. addButtonsOrOther stacks the caller's
 * elements below the message and makes the window taller by the height given for each, so callers
 * fill it first and then show it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElraRel
{
    /// <summary>
    /// Fenêtre de message : un titre, un message HTML et une zone où l'appelant ajoute ses boutons
    /// </summary>
    public class WindowBox : Window
    {
        private WebBrowser message = new WebBrowser();
        private StackPanel buttonsOrOther = new StackPanel();

        public WindowBox()
        {
            Width = 450;
            Height = 220;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            DockPanel panel = new DockPanel();
            // Docked at the bottom and added first, so the WebBrowser, as the DockPanel's last
            // child, fills the space left above it.
            DockPanel.SetDock(buttonsOrOther, Dock.Bottom);
            panel.Children.Add(buttonsOrOther);
            panel.Children.Add(message);
            Content = panel;
        }

        /// <summary>
        /// kind : 1 erreur, 2 avertissement ou information, 3 à propos
        /// </summary>
        public void messageBoxHtml(string title, string html, int kind)
        {
            Title = title;
            // Any kind other than 1 or 3, including 2, gives the blue text.
            string color = kind == 1 ? "#B00000" : (kind == 3 ? "#404040" : "#003070");
            message.NavigateToString("<html><head><meta http-equiv='Content-Type' content='text/html; charset=utf-8'></head>"
                + "<body style='font-family:Segoe UI,Arial;font-size:12px;color:" + color + "'>" + html + "</body></html>");
        }

        public void addButtonsOrOther(UIElement element, int height)
        {
            buttonsOrOther.Children.Add(element);
            Height += height;
        }
    }
}
