// Stand-in for UnityEngine.Texture, Texture2D, TextureFormat, FilterMode (Unity engine): pixels held in an ImageSharp image.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Bilinear = 1
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Image<Rgba32> pixels;

        /// <summary>
        /// The format and mip chain arguments are ignored in this stub; pixels are always RGBA32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Decodes PNG/JPEG bytes; the texture takes the image's size. False (texture unchanged) when they do not decode.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                pixels = Image.Load<Rgba32>(data);
            }
            catch (Exception)
            {
                return false;
            }
            width = pixels.Width;
            height = pixels.Height;
            return true;
        }

        public byte[] EncodeToJPG()
        {
            pixels ??= new Image<Rgba32>(Math.Max(width, 1), Math.Max(height, 1));
            using (MemoryStream stream = new MemoryStream())
            {
                pixels.SaveAsJpeg(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Apply does nothing in this stub, unlike Unity, which uploads changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }
}
