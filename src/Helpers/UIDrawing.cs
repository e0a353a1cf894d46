using System.Drawing;
using System.Drawing.Drawing2D;

namespace SystemInfoViewer.Helpers
{
    public static class UIDrawing
    {
        /// <summary>
        /// Đường viền hình chữ nhật bo tròn bốn góc với bán kính radius; người gọi giải phóng path.
        /// </summary>
        public static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            int d = radius * 2;
            path.AddArc(bounds.X, bounds.Y, d, d, 180, 90);
            path.AddArc(bounds.Right - d, bounds.Y, d, d, 270, 90);
            path.AddArc(bounds.Right - d, bounds.Bottom - d, d, d, 0, 90);
            path.AddArc(bounds.X, bounds.Bottom - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
