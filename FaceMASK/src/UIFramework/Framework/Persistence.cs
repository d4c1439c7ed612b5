using UIFramework.Photo;

namespace UIFramework.Framework
{
    /// <summary>
    /// What the app keeps in isolated storage across pages and runs: its photos and the one in editing.
    /// </summary>
    public class Persistence
    {
        /// <summary>
        /// One manager per process: pages that hold an earlier Persistence see what a later Load
        /// brought back from storage.
        /// </summary>
        private static readonly PhotoManager manager = new PhotoManager();

        /// <summary>
        /// Gets the photos and the photo in editing.
        /// </summary>
        public PhotoManager PhotoManager
        {
            get { return manager; }
        }

        /// <summary>
        /// Reads the stored state back from isolated storage.
        /// </summary>
        public static Persistence Load()
        {
            manager.Load();
            return new Persistence();
        }

        /// <summary>
        /// Writes the state to isolated storage, the photo in editing included.
        /// </summary>
        public void Save()
        {
            manager.Save();
        }
    }
}
