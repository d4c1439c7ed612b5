// Stand-in for the XNA media library of Windows Phone: the phone's pictures are the files of one folder (PHONE_PICTURES, default ./Pictures); a picture's token is its file name.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary
    {
        /// <summary>
        /// The pictures folder: the environment variable PHONE_PICTURES, else "Pictures" under the current directory.
        /// </summary>
        public static string PicturesFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PHONE_PICTURES");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Directory.GetCurrentDirectory(), "Pictures") : folder;
            }
        }

        /// <summary>
        /// Writes the stream, from its current position, as a file of the pictures folder; throws when the folder can't be written.
        /// </summary>
        public Picture SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(PicturesFolder);
            var picture = new Picture(Path.GetFileName(name));
            using (var file = File.Create(picture.FilePath))
            {
                source.CopyTo(file);
            }

            return picture;
        }

        public Picture GetPictureFromToken(string token)
        {
            return new Picture(Path.GetFileName(token));
        }
    }

    public sealed class Picture
    {
        internal Picture(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        internal string FilePath
        {
            get { return Path.Combine(MediaLibrary.PicturesFolder, this.Name); }
        }

        public Stream GetImage()
        {
            return File.OpenRead(this.FilePath);
        }
    }
}
