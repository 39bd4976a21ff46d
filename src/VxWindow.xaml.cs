/*
 * WPF window whose constructor builds its interface from the paired XAML markup.
 */
using System.Windows;

namespace GithubDesktopZhTool
{
    /// <summary>
    /// VxWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VxWindow : Window
    {
        public VxWindow()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
