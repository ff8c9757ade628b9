/*
 * Each read of appIcon creates a new Icon from the embedded .ico resource stream.
 */
using System.Drawing;

namespace JalleLor.Properties
{
    internal static class Resources
    {
        //Пустая иконка-заглушка для трэя
        internal static Icon appIcon
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("JalleLor.Properties.appIcon.ico")); }
        }
    }
}
