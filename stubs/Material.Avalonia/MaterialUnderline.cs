// Stand-in for Material.Avalonia's MaterialUnderline: the thin line drawn under an input control.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace Material.Styles.Controls
{
    public class MaterialUnderline : Control
    {
        private static readonly IBrush LineBrush = Brush.Parse("#FF7894D3");

        public MaterialUnderline()
        {
            Height = 1;
            VerticalAlignment = VerticalAlignment.Bottom;
        }

        public override void Render(DrawingContext context)
        {
            context.FillRectangle(LineBrush, new Rect(Bounds.Size));
        }
    }
}
