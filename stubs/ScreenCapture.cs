// Stand-in for the GDI window capture (GetWindowDC and BitBlt do not exist under Mono): it
// copies the screen rectangle of the control of a window handle into a bitmap and saves it.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace ScreenCapture
{
    public class ScreenCapture
    {
        public void CaptureWindowToFile(IntPtr handle, string filename, ImageFormat format)
        {
            Control Window = Control.FromHandle(handle);
            Rectangle Area = Window.RectangleToScreen(Window.ClientRectangle);
            using (Bitmap Image = new Bitmap(Area.Width, Area.Height))
            {
                using (Graphics Canvas = Graphics.FromImage(Image))
                {
                    Canvas.CopyFromScreen(Area.Location, Point.Empty, Area.Size);
                }
                using (FileStream Output = File.Create(filename))
                {
                    Image.Save(Output, format);
                }
            }
        }
    }
}
