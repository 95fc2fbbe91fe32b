/*
 * Three thumbnail icon sizes; each member's value is its numeric size.
 */
namespace Quadalin
{
    public enum ThumbnailIconSize
    {
        Small = 16, Medium = 24, Large = 32
    }
}
