// Stand-in for Pechkin, an HTML-to-PDF renderer that the NuGet here does not serve. A renderer is
// not rebuilt: the settings change nothing, and Convert hands back the bytes of the HTML as it is.
using System.Drawing.Printing;
using System.Text;

namespace Pechkin
{
    public class GlobalConfig
    {
        public GlobalConfig SetPaperSize(PaperKind kind)
        {
            return this;
        }
    }

    public class ObjectConfig
    {
        public ObjectConfig SetLoadImages(bool value)
        {
            return this;
        }

        public ObjectConfig SetAllowLocalContent(bool value)
        {
            return this;
        }

        public ObjectConfig SetPrintBackground(bool value)
        {
            return this;
        }
    }
}

namespace Pechkin.Synchronized
{
    public class SynchronizedPechkin
    {
        public SynchronizedPechkin(GlobalConfig config)
        {
        }

        public byte[] Convert(ObjectConfig objectConfig, string html)
        {
            return Encoding.UTF8.GetBytes(html);
        }
    }
}
