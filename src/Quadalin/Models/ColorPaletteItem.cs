/*
 * Pairs a color with a display name. The constructor rejects a null, empty or whitespace-only
 * name, and neither value can change afterwards.
 */
using System;
using System.Windows.Media;

using Quadalin.Attributes;

namespace Quadalin.Models
{
    [Author("John Doe", Version = 1.0)]
    public sealed class ColorPaletteItem
    {
        public ColorPaletteItem(Color color, string name)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A color name must contain at least one non-whitespace character.", "name");
            }

            Color = color;
            ColorName = name;
        }

        public Color Color { get; private set; }
        public string ColorName { get; private set; }
    }
}
