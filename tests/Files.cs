using System;
using System.IO;
using System.Linq;
using System.Text;

namespace LannoLor.Tests
{
    /// <summary>
    /// One item of a clip list, written in the file's byte layout.
    /// </summary>
    class Item
    {
        public string Path = string.Empty;
        public uint StartIndex, EndIndex, PacketSize, Unknown1 = 7;
        public ulong StartPacket, EndPacket, LastPacket, PtsStart, PtsEnd;
        public byte[] Unknown2 = { 1, 2, 3, 4, 5, 6 };
    }

    static class Files
    {
        public static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lannolor-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A 12-byte header, then 562 bytes an item.
        /// </summary>
        public static byte[] ClipList(params Item[] items)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("CLIPLIST"));
            w.Write((ushort)3);
            w.Write((ushort)items.Length);
            foreach (Item i in items)
            {
                byte[] path = new byte[500];
                Encoding.UTF8.GetBytes(i.Path).CopyTo(path, 0);
                w.Write(path);
                w.Write(i.StartIndex); w.Write(i.EndIndex);
                w.Write(i.StartPacket); w.Write(i.EndPacket); w.Write(i.LastPacket);
                w.Write(i.PtsStart); w.Write(i.PtsEnd);
                w.Write(i.PacketSize); w.Write(i.Unknown1);
                w.Write(i.Unknown2);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// The cutter stand-in, with the converter it uses, copied to the folder "cut" of dir.
        /// </summary>
        public static string Cutter(string dir)
        {
            string cutFolder = Directory.CreateDirectory(Path.Combine(dir, "cut")).FullName;
            foreach (string file in new[] { "DraratiaCut.exe", "LannoLorClipConv.exe" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(cutFolder, file));
            }
            return Path.Combine(cutFolder, "DraratiaCut.exe");
        }

        public static string Write(string folder, string name, byte[] bytes)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public static string Write(string folder, string name, string text)
        {
            return Write(folder, name, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// A TS file of 188-byte packets, each byte telling its packet and place.
        /// </summary>
        public static byte[] TS(int packets, int seed)
        {
            return Enumerable.Range(0, packets * 188).Select(i => (byte)(i / 188 * 31 + i % 188 + seed)).ToArray();
        }
    }
}
