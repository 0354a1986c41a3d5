/*
 * Shows a borderless, topmost branded dialog and installs a ClickOnce application from a
 * deployment manifest URL while the dialog is open. TryInstall builds the window and, once its
 * content has rendered, hands the URL to RunInstall with two callbacks. Those callbacks marshal
 * onto the window's dispatcher: one updates the progress bar, the other records the error and
 * closes the dialog. ShowDialog blocks until that close, so TryInstall returns only after the
 * install has finished or failed.
 */
using System;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fusion.ClickOnce.Installer
{
    internal static class BrandedInstall
    {
        //  Show a modal window with an orange progress bar while the ClickOnce application is downloaded
        //  from the deployment manifest URL. Returns true once the download completes without error,
        //  otherwise false.
        internal static bool TryInstall(string url, string title, string message)
        {
            // A URL that is not absolute fails here before any window is shown; RunInstall
            // performs the same check on its own.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri manifestUri)) return false;

            SolidColorBrush brushBlack  = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#454545"));
            SolidColorBrush brushOrange = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C84600"));
            SolidColorBrush brushGrey   = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0E0E0"));

            Window win = new Window
            {
                Title = title, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.Height, Width = 460,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2F2F2F")),
                Topmost = true, ShowInTaskbar = false
            };

            TextBlock txtTitle = new TextBlock
            {
                Text = title, Foreground = Brushes.White, FontSize = 16, FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 12)
            };
            TextBlock txtMsg = new TextBlock
            {
                Text = message, Foreground = brushGrey, FontSize = 13, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 18)
            };
            // Starts indeterminate because no size is known until the first progress report
            // switches the bar to a percentage.
            ProgressBar bar = new ProgressBar
            {
                Height = 10, Minimum = 0, Maximum = 100, IsIndeterminate = true,
                Foreground = brushOrange, Background = brushBlack, BorderThickness = new Thickness(0)
            };
            TextBlock pctBlock = new TextBlock
            {
                Text = string.Empty, Foreground = brushGrey, FontSize = 12,
                Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right
            };

            StackPanel body = new StackPanel { Margin = new Thickness(26, 22, 26, 20) };
            body.Children.Add(txtTitle);
            body.Children.Add(txtMsg);
            body.Children.Add(bar);
            body.Children.Add(pctBlock);

            // DockPanel pins the accent strip to the top edge; the body, added last, fills the
            // remaining space because LastChildFill defaults to true.
            Border accent = new Border { Height = 4, Background = brushOrange };
            DockPanel root = new DockPanel();
            DockPanel.SetDock(accent, Dock.Top);
            root.Children.Add(accent);
            root.Children.Add(body);
            win.Content = new Border { BorderBrush = brushBlack, BorderThickness = new Thickness(1), Child = root };

            bool success = false;
            Exception error = null;
            // Setting DialogResult ends ShowDialog; if that throws, for example when the window
            // was not shown as a dialog, the window is closed directly instead.
            Action close = () => { try { win.DialogResult = true; } catch { win.Close(); } };
            // The install starts only after the window has rendered, so the dialog is on screen
            // before any download begins.
            win.ContentRendered += (s, e) =>
            {
                RunInstall(url,
                    (pct, done, total) => win.Dispatcher.Invoke(() =>
                    {
                        // Progress arrives as a percentage, bytes done and total bytes; the first
                        // report turns off the indeterminate animation.
                        bar.IsIndeterminate = false;
                        bar.Value = pct;
                        double mb = 1024.0 * 1024.0;
                        // With done = 5,242,880 and total = 10,485,760 at 50, the text reads "50%
                        // (5.0 / 10.0 MB)"; when total is 0 or less only "50%" is shown.
                        pctBlock.Text = total > 0
                            ? $"{pct}%  ({done / mb:0.0} / {total / mb:0.0} MB)"
                            : pct + "%";
                    }),
                    err => win.Dispatcher.Invoke(() =>
                    {
                        // A null error means the download finished normally, and this is the only
                        // path that sets success.
                        error = err;
                        success = (err == null);
                        close();
                    }));
            };

            // ShowDialog blocks until close runs; an exception from it is kept so the method
            // returns false.
            try { win.ShowDialog(); } catch (Exception dlgEx) { error = dlgEx; }
            return success && error == null;
        }

        //  ClickOnce deployment manifest URL (the .application file).
        //  GetManifestAsync() fetches the manifest without the payload; once it arrives the requirements
        //  are asserted and the application download starts.
        //  DownloadProgressChanged fires as the payload downloads — that drives the bar.
        internal static void RunInstall(string url, Action<int, long, long> onProgress, Action<Exception> onCompleted)
        {
            // An invalid URL is reported through the callback rather than thrown, so callers
            // receive every failure the same way.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri manifestUri))
            {
                onCompleted(new ArgumentException("Invalid deployment URL: " + url));
                return;
            }

            InPlaceHostingManager iphm;
            try { iphm = new InPlaceHostingManager(manifestUri, false); }
            catch (Exception ex) { onCompleted(ex); return; }
            // Every completion below releases the hosting manager first.
            Action<Exception> completed = onCompleted;
            // The original delegate is saved in completed first, because without that the new
            // lambda would call itself; the handlers below capture the rebound onCompleted and
            // therefore reach the disposing version.
            onCompleted = err => { iphm.Dispose(); completed(err); };

            // Manifest phase: a manifest error, unmet requirements or a failing download start
            // each end the install through onCompleted, so the payload download begins only after
            // the requirements check passes.
            iphm.GetManifestCompleted += (s, e) =>
            {
                if (e.Error != null) { onCompleted(e.Error); return; }
                try { iphm.AssertApplicationRequirements(true); }
                catch (Exception ex) { onCompleted(ex); return; }
                try { iphm.DownloadApplicationAsync(); }
                catch (Exception ex) { onCompleted(ex); }
            };
            iphm.DownloadProgressChanged += (s, e) => onProgress(e.ProgressPercentage, e.BytesDownloaded, e.TotalBytesToDownload);
            // e.Error is null on a successful download, which TryInstall reads as success.
            iphm.DownloadApplicationCompleted += (s, e) => onCompleted(e.Error);

            // All three handlers are attached before this call, so no manifest or download event
            // can be missed.
            try { iphm.GetManifestAsync(); }
            catch (Exception ex) { onCompleted(ex); }
        }
    }
}
