/*
 * Stores a straight segment as two endpoint coordinates, taken either from two points or from one
 * edge of a rectangle. The coordinates are public doubles copied out of the WPF Point and Rect
 * values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Presenter
{
    class LineSegment
    {
        public  double x1, y1, x2, y2;
        public LineSegment(Point p1, Point p2)
        {
            this.x1 = p1.X;
            this.y1 = p1.Y;
            this.x2 = p2.X;
            this.y2 = p2.Y;
        }
        /// <summary>
        /// Left and Right edges run top to bottom, and Top and Buttom edges run left to right, so
        /// x1,y1 is the top or left end. Any other side value leaves all four coordinates at 0.
        /// </summary>
        public LineSegment(Rect rect, IntersectionSide side)
        {
            switch (side)    
            {
                case IntersectionSide.Left:
                    x1 = rect.TopLeft.X;
                    y1 = rect.TopLeft.Y;
                    x2 = rect.BottomLeft.X;
                    y2 = rect.BottomLeft.Y;
                    break;
                case IntersectionSide.Top:
                    x1 = rect.TopLeft.X;
                    y1 = rect.TopLeft.Y;
                    x2 = rect.TopRight.X;
                    y2 = rect.TopRight.Y;
                    break;
                case IntersectionSide.Right:
                    x1 = rect.TopRight.X;
                    y1 = rect.TopRight.Y;
                    x2 = rect.BottomRight.X;
                    y2 = rect.BottomRight.Y;
                    break;
                case IntersectionSide.Buttom:
                    x1 = rect.BottomLeft.X;
                    y1 = rect.BottomLeft.Y;
                    x2 = rect.BottomRight.X;
                    y2 = rect.BottomRight.Y;
                    break;
            }
        }
    }
}
