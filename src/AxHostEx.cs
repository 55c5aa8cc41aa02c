/*
 * Subclasses AxHost only to expose its protected static helper that turns a .NET Image into an OLE
 * IPictureDisp.
 */
using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace MineBex
{
    public class AxHostEx : AxHost
    {
        public AxHostEx()
            : base(null)
        {
        }

        public static IPictureDisp GetIPictureDispFromPicture(Image image)
        {
            return (IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
