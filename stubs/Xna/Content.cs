// Stand-in for XNA 4.0 on this host: loads content from source files instead of built .xnb files: name.png
// as a Texture2D and name.spritefont (an XNA font description) as a SpriteFont.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        internal ContentManager()
        {
            RootDirectory = "";
        }

        /// <summary>
        /// Relative to the program's folder.
        /// </summary>
        public string RootDirectory { get; set; }

        /// <summary>
        /// Each name is loaded once and the same object handed out after that.
        /// </summary>
        public T Load<T>(string assetName)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory, assetName);
                string extension = typeof(T) == typeof(Texture2D) ? ".png" : typeof(T) == typeof(SpriteFont) ? ".spritefont" : null;
                if (extension == null || !File.Exists(path + extension))
                {
                    throw new ContentLoadException("Error loading \"" + assetName + "\": no " + typeof(T).Name + " file at " + path + extension);
                }

                if (extension == ".png")
                {
                    using (FileStream stream = File.OpenRead(path + extension))
                    {
                        asset = Texture2D.FromStream(null, stream);
                    }
                }
                else
                {
                    asset = SpriteFont.FromDescription(path + extension);
                }

                loadedAssets[assetName] = asset;
            }

            return (T)asset;
        }
    }

    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }
}
