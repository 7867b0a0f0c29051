// Stands in for XNA's media library: pictures are saved under Pictures/ in the current directory.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        public void SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory("Pictures");
            var path = Path.Combine("Pictures", name);
            for (int n = 1; File.Exists(path); n++)
            {
                path = Path.Combine("Pictures", Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name));
            }
            using (var file = File.Create(path))
            {
                source.CopyTo(file);
            }
            Console.WriteLine("picture saved: " + path);
        }
    }
}
