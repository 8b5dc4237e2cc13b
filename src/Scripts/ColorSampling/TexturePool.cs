/*
 * Keeps Texture2Ds on a free stack per width and height, so screen reads can reuse one instead of
 * allocating. GetTexture pops from the matching stack or creates an RGBA32 texture without
 * mipmaps, and RecycleTexture pushes a texture back onto the stack for its size. Contents are not
 * cleared between uses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Textures read from the screen, kept by size to be used again.
    /// </summary>
    public class TexturePool
    {
        private readonly Dictionary<long, Stack<Texture2D>> m_Free = new Dictionary<long, Stack<Texture2D>>();

        /// <summary>
        /// A texture of the given size, new or used before.
        /// </summary>
        public Texture2D GetTexture(int inWidth, int inHeight)
        {
            Stack<Texture2D> free;
            if (m_Free.TryGetValue(Key(inWidth, inHeight), out free))
            {
                while (free.Count > 0)
                {
                    Texture2D texture = free.Pop();
                    // Textures destroyed while in the pool test false here and are dropped.
                    if (texture)
                        return texture;
                }
            }
            return new Texture2D(inWidth, inHeight, TextureFormat.RGBA32, false);
        }

        /// <summary>
        /// Gives back a texture to use again.
        /// </summary>
        public void RecycleTexture(Texture2D inTexture)
        {
            if (!inTexture)
                return;

            long key = Key(inTexture.width, inTexture.height);
            Stack<Texture2D> free;
            if (!m_Free.TryGetValue(key, out free))
                m_Free[key] = free = new Stack<Texture2D>();
            free.Push(inTexture);
        }

        static private long Key(int inWidth, int inHeight)
        {
            // Width fills the upper 32 bits and height the lower 32; casting height to uint stops
            // sign extension from overwriting the width bits. 640 by 480 gives (640 << 32) | 480.
            return ((long) inWidth << 32) | (uint) inHeight;
        }
    }
}
