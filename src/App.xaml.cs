/*
 * Marks exceptions left unhandled on the UI dispatcher as handled, so the app keeps running, and
 * shows only their message.
 */
using System.Windows;
using System.Windows.Threading;

namespace GithubDesktopZhTool
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            MessageBox.Show(e.Exception.Message);
        }
    }
}
