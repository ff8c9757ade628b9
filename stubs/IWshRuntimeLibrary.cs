// Stand-in for the Windows Script Host object model (the COM library IWshRuntimeLibrary), which is not to be had
// in this build: only the members that the launcher calls. Save() writes the shortcut as a Shell Link (.lnk) file
// that names its target and working folder.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private const int LinkInfoHeaderSize = 0x1C;
        private const int VolumeIdSize = 0x11;

        private readonly string pathLink;

        public WshShortcut(string pathLink)
        {
            this.pathLink = pathLink;
        }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            var target = Encoding.Default.GetBytes(TargetPath + "\0");
            var basePathOffset = LinkInfoHeaderSize + VolumeIdSize;
            using(var w = new BinaryWriter(File.Create(pathLink)))
            {
                //ShellLinkHeader: HasLinkInfo | HasWorkingDir | IsUnicode, shown normally
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(0x92);
                w.Write(new byte[36]);
                w.Write(1);
                w.Write(new byte[12]);

                //LinkInfo: the target as a local path on a fixed drive
                w.Write(basePathOffset + target.Length + 1);
                w.Write(LinkInfoHeaderSize);
                w.Write(1);
                w.Write(LinkInfoHeaderSize);
                w.Write(basePathOffset);
                w.Write(0);
                w.Write(basePathOffset + target.Length);
                w.Write(VolumeIdSize);
                w.Write(3);
                w.Write(0);
                w.Write(0x10);
                w.Write((byte) 0);
                w.Write(target);
                w.Write((byte) 0);

                //StringData WORKING_DIR, then the terminal block
                w.Write((ushort) WorkingDirectory.Length);
                w.Write(Encoding.Unicode.GetBytes(WorkingDirectory));
                w.Write(0);
            }
        }
    }
}
