// Stand-in for OxyPlot.Wpf's PngExporter (a renderer, not rebuilt here): it writes a PNG of the
// given size on the given background, with the model's title in place of the plot.
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter : IExporter
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public OxyColor Background { get; set; }

        public void Export(IPlotModel model, Stream stream)
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawRectangle(new SolidColorBrush(Color.FromArgb(Background.A, Background.R, Background.G, Background.B)), null, new Rect(0, 0, Width, Height));
                var title = (model as PlotModel)?.Title ?? string.Empty;
                // Drawn in fixed white 16-point Segoe UI, whereas OxyPlot renders the title with
                // the model's own title font, size and colour.
                context.DrawText(new FormattedText(title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 16, Brushes.White, 1.0), new Point(8, 8));
            }
            var bitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }
    }

    public static class ExporterExtensions
    {
        public static void ExportToFile(this IExporter exporter, IPlotModel model, string path)
        {
            using (var stream = File.Create(path))
                exporter.Export(model, stream);
        }
    }
}
