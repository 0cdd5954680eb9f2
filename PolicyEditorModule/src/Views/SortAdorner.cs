using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Draws a small black triangle near the right edge of a header to show the current sort
    /// direction.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry _AscGeometry =
            Geometry.Parse("M 0,4 L 8,4 L 4,0 Z");
        private static readonly Geometry _DescGeometry =
            Geometry.Parse("M 0,0 L 8,0 L 4,4 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
          : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Headers narrower than 20 units get no arrow.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            // The 8-by-4 triangle starts 15 units from the right edge and is centred vertically: a
            // header 25 high gives a top offset of (25 - 5) / 2 = 10.
            drawingContext.PushTransform(
              new TranslateTransform(
                  AdornedElement.RenderSize.Width - 15,
                  (AdornedElement.RenderSize.Height - 5) / 2));

            drawingContext.DrawGeometry(Brushes.Black, null,
              this.Direction == ListSortDirection.Ascending ?
                _AscGeometry : _DescGeometry);

            drawingContext.Pop();
        }
    }
}
