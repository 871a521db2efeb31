/*
 * Fixed stroke velocity levels, rising from ghost at 0.4 to strong accent at 1.
 */
namespace TORVOTEC.Patterns
{
    internal static class StrokeVelocity
    {
        public const float Ghost = 0.4f;
        public const float Normal = 0.6f;
        public const float Accent = 0.8f;
        public const float StrongAccent = 1f;
    }
}
