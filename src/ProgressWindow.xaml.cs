/*
 * Shows a window whose content comes from its markup; the code only initializes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace BL3675
{
    /// <summary>
    /// ProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
