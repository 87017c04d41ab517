// Stand-in for the licence window of the maker's common-UI library: it shows the licence state and
// lets the user try a key, which the licence refuses, or open the purchase page.
using System.Windows;
using System.Windows.Controls;

namespace ElraRel
{
    public class WindowLic : Window
    {
        private IManageUI manageUI;
        private TextBlock state = new TextBlock();
        private TextBox key = new TextBox();

        public WindowLic(IManageUI manageUI, string shortProductName)
        {
            this.manageUI = manageUI;
            Title = shortProductName + " - Licence";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            state.TextWrapping = TextWrapping.Wrap;
            showStatus(UICommon.getLicenseStatus(manageUI));
            panel.Children.Add(state);
            panel.Children.Add(new Label { Content = "Clé de licence" });
            panel.Children.Add(key);
            WrapPanel buttons = new WrapPanel();
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            Button purchase = new Button { Content = "Acheter", Width = 90, Margin = new Thickness(2) };
            purchase.Click += (sender, e) => UICommon.openUrl(manageUI.getURL_PURCHASE());
            Button apply = new Button { Content = "Valider", Width = 90, Margin = new Thickness(2) };
            apply.Click += (sender, e) => showStatus(UICommon.getLicense(manageUI).tryLicense(key.Text));
            Button close = new Button { Content = "Fermer", Width = 90, Margin = new Thickness(2) };
            close.Click += (sender, e) => Close();
            buttons.Children.Add(purchase);
            buttons.Children.Add(apply);
            buttons.Children.Add(close);
            panel.Children.Add(buttons);
            Content = panel;
        }

        private void showStatus(int status)
        {
            state.Text = manageUI.getShortProductName() + " " + manageUI.getCurrentVersion() + " : "
                + (status == InstallLicense.LicenseStatus.BROKEN ? "clé refusée." : "aucune licence valide.");
        }
    }
}
