// Stand-in for the engine's GPU texture (a renderer resource; not rebuilt here): keeps what the
// texture shows and its size, so a host can tell which icon or capture it is.
using System;

namespace Common.Resources
{
    public class Texture : IDisposable
    {
        public string Name { get; }
        public int Width { get; }
        public int Height { get; }
        public bool IsDisposed { get; private set; }

        public Texture(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
