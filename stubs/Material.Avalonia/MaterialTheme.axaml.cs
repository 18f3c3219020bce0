// Stand-in for Material.Avalonia's MaterialTheme (see MaterialTheme.axaml).
using Avalonia.Markup.Xaml;

namespace Material.Styles.Themes
{
    public class MaterialTheme : Avalonia.Styling.Styles
    {
        public MaterialTheme()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
