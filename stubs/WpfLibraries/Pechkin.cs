// Stand-in for Pechkin, an HTML-to-PDF renderer that the NuGet here does not serve. A renderer is
// not rebuilt: Convert hands back the bytes of the HTML as it is.
using System.Drawing.Printing;
using System.Text;

namespace Pechkin
{
    public class GlobalConfig
    {
        public PaperKind PaperSize { get; private set; }

        public GlobalConfig SetPaperSize(PaperKind kind)
        {
            PaperSize = kind;
            return this;
        }
    }

    public class ObjectConfig
    {
        public bool LoadImages { get; private set; }
        public bool AllowLocalContent { get; private set; }
        public bool PrintBackground { get; private set; }

        public ObjectConfig SetLoadImages(bool value)
        {
            LoadImages = value;
            return this;
        }

        public ObjectConfig SetAllowLocalContent(bool value)
        {
            AllowLocalContent = value;
            return this;
        }

        public ObjectConfig SetPrintBackground(bool value)
        {
            PrintBackground = value;
            return this;
        }
    }
}

namespace Pechkin.Synchronized
{
    public class SynchronizedPechkin
    {
        private readonly GlobalConfig _config;

        public SynchronizedPechkin(GlobalConfig config)
        {
            _config = config;
        }

        public byte[] Convert(ObjectConfig objectConfig, string html)
        {
            return Encoding.UTF8.GetBytes(html);
        }
    }
}
