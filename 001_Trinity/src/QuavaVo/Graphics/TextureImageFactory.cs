// Makes TextureImages from downloaded image bytes.
using UnityEngine;

namespace QuavaVo.Graphics
{
    public static class TextureImageFactory
    {
        /// <summary>
        /// LoadImage resizes the texture to the image; bytes that are no image leave it blank.
        /// </summary>
        public static TextureImage LoadTexture(byte[] bytes)
        {
            Texture2D texture = new Texture2D(2, 2);
            if (bytes != null)
                texture.LoadImage(bytes);
            return new TextureImage(texture);
        }
    }
}
