/*
 * Main window code-behind whose constructor loads the window's XAML markup through
 * AvaloniaXamlLoader.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace TALDANIX.Check.Views
{
    public class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent(true);
        }

        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml) {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
