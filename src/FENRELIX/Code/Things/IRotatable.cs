/*
 * A transformable object with an angle, held as a double, that can be read and set.
 */
namespace FENRELIX.Code.Things
{
    public interface IRotatable : ITransformable
    {
        double Angle { get; set; }
    }
}
