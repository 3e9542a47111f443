// Stands in for the game's TaleWorlds.Library: only the members that the mod and the host call.
namespace TaleWorlds.Library
{
    /// <summary>
    /// A colour, kept as the 0xAARRGGBB value it was made from.
    /// </summary>
    public struct Color
    {
        public uint Value;

        public static Color FromUint(uint value)
        {
            return new Color { Value = value };
        }
    }

    /// <summary>
    /// A position on the campaign map.
    /// </summary>
    public struct Vec2
    {
        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float DistanceSquared(Vec2 other)
        {
            return (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
        }
    }

    public static class MathF
    {
        public static float Clamp(float value, float minValue, float maxValue)
        {
            if (value < minValue)
            {
                return minValue;
            }
            return value > maxValue ? maxValue : value;
        }
    }
}
