/*
 * Sine and cosine of 30 degrees as floats; the cosine is √3/2 rounded.
 */
namespace FENRELIX
{
    public static class Constants
    {
        public const float SIN_DEGREE_30 = 0.5f;
        public const float COS_DEGREE_30 = 0.8660254f;
    }
}
