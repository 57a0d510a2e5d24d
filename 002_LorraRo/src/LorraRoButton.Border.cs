using Microsoft.Maui.Controls.Shapes;

namespace LorraRo
{
    /// <summary>
    /// The Button-like look setters callers use (AppGlobal.Initialise's update alert): the border's
    /// colour, width and corner radius, and the text size (until the next layout of the button).
    /// </summary>
    public partial class LorraRoButton
    {
        public Color BorderColor { get => (border.Stroke as SolidColorBrush)?.Color; set => border.Stroke = new SolidColorBrush(value); }
        public double BorderWidth { get => border.StrokeThickness; set => border.StrokeThickness = value; }
        public double BorderRadius { get => (border.StrokeShape as RoundRectangle)?.CornerRadius.TopLeft ?? 0; set => border.StrokeShape = new RoundRectangle { CornerRadius = value }; }
        public double FontSize { get => label.FontSize; set => label.FontSize = value; }
    }
}
