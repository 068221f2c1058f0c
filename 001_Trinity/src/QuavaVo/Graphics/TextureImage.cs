// A downloaded image (PNG or JPG bytes) decoded into an engine texture.
using UnityEngine;

namespace QuavaVo.Graphics
{
    public class TextureImage
    {
        private readonly Texture2D m_Texture;

        public TextureImage(Texture2D texture)
        {
            m_Texture = texture;
        }

        public Texture2D GetTexture2D()
        {
            return m_Texture;
        }
    }
}
