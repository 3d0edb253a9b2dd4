// Stand-in for MPF for Projects' Utilities: only the member the extension's project node calls.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Project
{
    public static class Utilities
    {
        /// <summary>
        /// Cuts a horizontal strip of 16x16 images into an image list.
        /// </summary>
        public static ImageList GetImageList(Stream imageStream)
        {
            var list = new ImageList { ImageSize = new Size(16, 16) };
            if (imageStream != null)
            {
                list.Images.AddStrip(Image.FromStream(imageStream));
            }
            return list;
        }
    }
}
