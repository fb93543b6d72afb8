// Stands in for XNA 3.1's MultiSampleType, which MonoGame lacks. Profiles save these values.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum MultiSampleType
    {
        None = 0,
        TwoSamples = 2,
        FourSamples = 4
    }
}
