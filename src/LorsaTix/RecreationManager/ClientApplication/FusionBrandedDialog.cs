/*
 * Builds and shows a borderless, topmost WPF message window entirely in code. It has a 4-pixel
 * accent strip, a bold title, a wrapped message and an OK button drawn as a Border. Show blocks
 * until a click on OK, Enter or Escape sets DialogResult, which closes the window. The hover
 * effect shares the brushes created at the top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LorsaTix.RecreationManager.ClientApplication
{
    // Brand-matched modal dialog. Shows a single message and an OK button
    // styled with Fusion's orange on a dark background.
    internal static class FusionBrandedDialog
    {
        internal static void Show(string title, string message)
        {
            // The brushes are created on each call from hex strings, and the OK hover handlers
            // swap between accent and accentHov.
            var bg        = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2F2F2F"));
            var accent    = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C84600"));
            var accentHov = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0561F"));
            var fg        = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0E0E0"));
            var border    = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#454545"));

            // With WindowStyle.None there is no system title bar or close button. Width stays at
            // 460 while SizeToContent.Height grows the window to fit the wrapped message.
            var win = new Window
            {
                Title                 = title,
                WindowStyle           = WindowStyle.None,
                ResizeMode            = ResizeMode.NoResize,
                SizeToContent         = SizeToContent.Height,
                Width                 = 460,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Background            = bg,
                Topmost               = true,
                ShowInTaskbar         = false,
            };

            var titleTb = new TextBlock
            {
                Text         = title,
                Foreground   = Brushes.White,
                FontSize     = 16,
                FontWeight   = FontWeights.Bold,
                Margin       = new Thickness(0, 0, 0, 12),
            };

            var bodyTb = new TextBlock
            {
                Text         = message,
                Foreground   = fg,
                FontSize     = 13,
                TextWrapping = TextWrapping.Wrap,
                Margin       = new Thickness(0, 0, 0, 22),
            };

            var okBorder = new Border
            {
                Background      = accent,
                CornerRadius    = new CornerRadius(2),
                Padding         = new Thickness(28, 9, 28, 9),
                HorizontalAlignment = HorizontalAlignment.Right,
                Cursor          = Cursors.Hand,
                Child           = new TextBlock
                {
                    Text       = "OK",
                    Foreground = Brushes.White,
                    FontSize   = 13,
                    FontWeight = FontWeights.SemiBold,
                },
            };

            okBorder.MouseEnter += delegate { okBorder.Background = accentHov; };
            okBorder.MouseLeave += delegate { okBorder.Background = accent; };
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return.
            okBorder.MouseLeftButtonUp += delegate { win.DialogResult = true; };

            var content = new StackPanel
            {
                Margin = new Thickness(26, 22, 26, 20),
            };
            content.Children.Add(titleTb);
            content.Children.Add(bodyTb);
            content.Children.Add(okBorder);

            var accentTop = new Border
            {
                Height     = 4,
                Background = accent,
            };

            var dock = new DockPanel();
            // The strip is docked to the top; the content is added last, so the DockPanel's last
            // child fills the space below it.
            DockPanel.SetDock(accentTop, Dock.Top);
            dock.Children.Add(accentTop);
            dock.Children.Add(content);

            win.Content = new Border { BorderBrush = border, BorderThickness = new Thickness(1), Child = dock };
            // Enter and Escape both dismiss the dialog the same way the OK button does.
            win.KeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.Key == Key.Return || e.Key == Key.Escape) win.DialogResult = true;
            };
            // Blocks the caller until the window closes; the dialog result is not returned.
            win.ShowDialog();
        }
    }
}
