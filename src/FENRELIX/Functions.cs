/*
 * Static helpers shared across the game for scalar limits, angle arithmetic in radians, vector and
 * segment geometry, rectangles built around centres, world-to-screen conversion and colour channel
 * edits. Angles count counterclockwise with screen Y pointing down: getAngle, shift and rotate all
 * negate Y, so 0 points right and π/2 points up on screen. Most angle functions pass through
 * clampAngle, so their results lie in [0, 2π). The world and screen conversions read Camera state
 * at each call, so their results follow wherever the camera is at that moment.
 */
using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    public static class Functions
    {
        public const double EPSILON = 0.0001;

        private const double TWO_PI = Math.PI * 2.0;

        #region Numbers

        public static float sqr(float value)
        {
            return value * value;
        }

        public static double sqr(double value)
        {
            return value * value;
        }

        /// <summary>
        /// If min exceeds max, a value below min returns min, so min takes precedence over max.
        /// </summary>
        public static int clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// NaN fails both comparisons and is returned unchanged.
        /// </summary>
        public static float clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Not a modular wrap: any value above max jumps straight to min and any value below min to
        /// max, so wrap(7, 0, 5) gives 0, not 1; stepping one place past either end lands on the
        /// other end.
        /// </summary>
        public static int wrap(int value, int min, int max)
        {
            if (value > max)
            {
                return min;
            }
            if (value < min)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// PadLeft only lengthens, so padZeroes(1234, 2) stays "1234"; for a negative value the
        /// zeroes go before the minus sign, giving "0-5" for (-5, 3).
        /// </summary>
        public static string padZeroes(int value, int digits)
        {
            return value.ToString().PadLeft(digits, '0');
        }

        #endregion

        #region Angles

        /// <summary>
        /// The C# % operator keeps the dividend's sign, so a negative remainder needs one TWO_PI
        /// added: -π/2 becomes 3π/2.
        /// </summary>
        public static double clampAngle(double angle)
        {
            angle %= TWO_PI;
            if (angle < 0)
            {
                angle += TWO_PI;
            }
            return angle;
        }

        public static double degreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double radiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// Degrees are converted and then normalised, so -90 gives 3π/2.
        /// </summary>
        public static double getAngle(double degrees)
        {
            return clampAngle(degreesToRadians(degrees));
        }

        /// <summary>
        /// The Y difference is taken as from minus to because screen Y grows downward, so a target
        /// straight above gives π/2 and one to the right gives 0; identical points give Atan2(0, 0)
        /// = 0.
        /// </summary>
        public static double getAngle(Vector2 from, Vector2 to)
        {
            return clampAngle(Math.Atan2(from.Y - to.Y, to.X - from.X));
        }

        public static double getAngle(Thing from, Thing to)
        {
            return getAngle(from.getLocation(), to.getLocation());
        }

        /// <summary>
        /// This is the shortest unsigned gap, in [0, π]. Once both angles are normalised, a raw
        /// difference above π is measured the other way round, so 0.1 and 6.2 give 2π − 6.1 ≈ 0.18.
        /// </summary>
        public static double arcDistance(double angleA, double angleB)
        {
            double distance = Math.Abs(clampAngle(angleA) - clampAngle(angleB));
            if (distance > Math.PI)
            {
                distance = TWO_PI - distance;
            }
            return distance;
        }

        /// <summary>
        /// The gap is measured one way round, in [0, 2π). Counterclockwise from 0.5 to 0.2 is 2π −
        /// 0.3, while clockwise it is 0.3.
        /// </summary>
        public static double arcDistanceInDirection(double from, double to, bool counterClockwise)
        {
            if (counterClockwise)
            {
                return clampAngle(to - from);
            }
            return clampAngle(from - to);
        }

        /// <summary>
        /// Only angle is normalised; high and low are compared as given. When low exceeds high, the
        /// arc is taken to cross zero, so low 5.5 and high 0.5 accept 6.0 and 0.2 but reject 3.0.
        /// </summary>
        public static bool isAngleBetween(double high, double low, double angle)
        {
            angle = clampAngle(angle);
            if (low <= high)
            {
                return angle >= low && angle <= high;
            }
            return angle >= low || angle <= high;
        }

        /// <summary>
        /// True when the direction has a negative screen X component; exactly straight up (π/2) and
        /// straight down (3π/2) are not left.
        /// </summary>
        public static bool isLeft(double angle)
        {
            angle = clampAngle(angle);
            return angle > Math.PI / 2.0 && angle < Math.PI * 1.5;
        }

        /// <summary>
        /// Divides the vertical component by SIN_DEGREE_30 and returns the direction of the result.
        /// The axis angles 0, π/2, π and 3π/2 map to themselves; with a divisor below 1, diagonals
        /// move toward vertical.
        /// </summary>
        public static double getIsometricAngle(double angle)
        {
            return clampAngle(Math.Atan2(Math.Sin(angle) / Constants.SIN_DEGREE_30, Math.Cos(angle)));
        }

        /// <summary>
        /// Divides by the length of the same rescaled unit vector that getIsometricAngle uses.
        /// Along angle 0 the length is unchanged, while along π/2 it is multiplied by
        /// SIN_DEGREE_30.
        /// </summary>
        public static float getIsometricLength(float length, double angle)
        {
            double sin = Math.Sin(angle) / Constants.SIN_DEGREE_30;
            double cos = Math.Cos(angle);
            return (float)(length / Math.Sqrt(sin * sin + cos * cos));
        }

        #endregion

        #region Vectors and points

        /// <summary>
        /// Y is subtracted so that positive angles move up on screen, so shift((0, 0), π/2, 10)
        /// gives (0, −10). Vector2 is a struct, so the caller's vector is not changed.
        /// </summary>
        public static Vector2 shift(Vector2 location, double angle, float distance)
        {
            location.X += (float)(Math.Cos(angle) * distance);
            location.Y -= (float)(Math.Sin(angle) * distance);
            return location;
        }

        /// <summary>
        /// In Y-down screen coordinates this turns the vector counterclockwise, in the same sense
        /// as shift: rotating (1, 0) by π/2 gives (0, −1).
        /// </summary>
        public static Vector2 rotate(Vector2 vector, double angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return new Vector2((float)(vector.X * cos + vector.Y * sin), (float)(vector.Y * cos - vector.X * sin));
        }

        /// <summary>
        /// When the option is on, the input is turned 45° the other way, its Y is scaled by
        /// SIN_DEGREE_30, and its original length is restored, so only the direction changes; (1,
        /// 0) first becomes about (0.707, 0.707). A zero input returns early, because normalising a
        /// zero vector would divide by zero.
        /// </summary>
        public static Vector2 rotateInput(Vector2 input)
        {
            if (!ConfigOptions.IsometricMovement || input == Vector2.Zero)
            {
                return input;
            }
            float length = input.Length();
            Vector2 rotated = rotate(input, -Math.PI / 4.0);
            rotated.Y *= Constants.SIN_DEGREE_30;
            rotated.Normalize();
            return rotated * length;
        }

        /// <summary>
        /// Squared distance in double with no square root; the Thing overload below returns float
        /// from Vector2.DistanceSquared instead.
        /// </summary>
        public static double distanceSqrd(Vector2 a, Vector2 b)
        {
            double x = a.X - b.X;
            double y = a.Y - b.Y;
            return x * x + y * y;
        }

        public static float distanceSqrd(Thing a, Thing b)
        {
            return Vector2.DistanceSquared(a.getLocation(), b.getLocation());
        }

        public static float distance(Vector2 a, Vector2 b)
        {
            return Vector2.Distance(a, b);
        }

        public static bool withinDistance(Vector2 a, Vector2 b, float distance)
        {
            // Both sides are squared, with the limit widened to double before squaring, so no
            // square root is taken. A point exactly at the distance counts as within it.
            return distanceSqrd(a, b) <= (double)distance * distance;
        }

        public static bool withinDistance(Thing a, Thing b, float distance)
        {
            return withinDistance(a.getLocation(), b.getLocation(), distance);
        }

        /// <summary>
        /// The int casts truncate toward zero rather than flooring, so (-0.5, 1.9) becomes (0, 1).
        /// </summary>
        public static Point getPoint(Vector2 vector)
        {
            return new Point((int)vector.X, (int)vector.Y);
        }

        public static Vector2 getVector2(Point point)
        {
            return new Vector2(point.X, point.Y);
        }

        public static Point add(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// 2D cross product of the line's direction with the vector to the point. It is zero when
        /// the three points are collinear, and its sign gives the side. For the line (0,0)→(1,0),
        /// the point (0,1), below it on screen, gives +1.
        /// </summary>
        public static float ptSideOfLine(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
        {
            return (lineEnd.X - lineStart.X) * (point.Y - lineStart.Y) - (lineEnd.Y - lineStart.Y) * (point.X - lineStart.X);
        }

        /// <summary>
        /// Projects the point onto the segment, clamps the parameter t to [0, 1] so the nearest
        /// point stays between the ends, and measures to that point. A zero-length segment is
        /// treated as a point, which avoids dividing by zero. For example, (5,3) against
        /// (0,0)–(4,0) gives t = 20/16 = 1.25, clamped to 1, so the distance to (4,0) is √10.
        /// </summary>
        public static float PtDistToLineSeg(Vector2 point, Vector2 segStart, Vector2 segEnd)
        {
            Vector2 segment = segEnd - segStart;
            float lengthSqrd = segment.LengthSquared();
            if (lengthSqrd == 0)
            {
                return Vector2.Distance(point, segStart);
            }
            float t = MathHelper.Clamp(Vector2.Dot(point - segStart, segment) / lengthSqrd, 0f, 1f);
            return Vector2.Distance(point, segStart + segment * t);
        }

        /// <summary>
        /// Segments that do not cross are closest at an endpoint of one of them, so the smallest of
        /// the four endpoint-to-segment distances is exact. Crossing or touching segments return 0.
        /// </summary>
        public static float EdgeEdgeDistance(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1)
        {
            if (segmentsIntersect(a0, a1, b0, b1))
            {
                return 0f;
            }
            float distance = PtDistToLineSeg(a0, b0, b1);
            distance = Math.Min(distance, PtDistToLineSeg(a1, b0, b1));
            distance = Math.Min(distance, PtDistToLineSeg(b0, a0, a1));
            return Math.Min(distance, PtDistToLineSeg(b1, a0, a1));
        }

        /// <summary>
        /// A proper crossing needs each segment's endpoints to lie strictly on opposite sides of
        /// the other segment's line. The second test catches touching and collinear cases: a zero
        /// side value puts an endpoint on the other segment's line, and onSegment then decides
        /// whether it falls within that segment.
        /// </summary>
        private static bool segmentsIntersect(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1)
        {
            float d1 = ptSideOfLine(a0, b0, b1);
            float d2 = ptSideOfLine(a1, b0, b1);
            float d3 = ptSideOfLine(b0, a0, a1);
            float d4 = ptSideOfLine(b1, a0, a1);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            {
                return true;
            }
            return (d1 == 0 && onSegment(a0, b0, b1)) || (d2 == 0 && onSegment(a1, b0, b1)) ||
                   (d3 == 0 && onSegment(b0, a0, a1)) || (d4 == 0 && onSegment(b1, a0, a1));
        }

        /// <summary>
        /// Only a bounding-box test. It works as an on-segment test because each caller has already
        /// found the point collinear with the segment.
        /// </summary>
        private static bool onSegment(Vector2 point, Vector2 segStart, Vector2 segEnd)
        {
            return point.X >= Math.Min(segStart.X, segEnd.X) && point.X <= Math.Max(segStart.X, segEnd.X) &&
                   point.Y >= Math.Min(segStart.Y, segEnd.Y) && point.Y <= Math.Max(segStart.Y, segEnd.Y);
        }

        #endregion

        #region Rectangles

        /// <summary>
        /// Halving an odd size truncates, so the extra pixel goes right and down: centre (10,10)
        /// with size (5,5) gives X = 8, covering 8..12. The centre coordinates are also truncated
        /// toward zero.
        /// </summary>
        public static Rectangle getRectangle(Vector2 center, Point size)
        {
            return new Rectangle((int)center.X - size.X / 2, (int)center.Y - size.Y / 2, size.X, size.Y);
        }

        /// <summary>
        /// Gives the same result as the overload above, but takes its inputs by ref and returns the
        /// rectangle through out.
        /// </summary>
        public static void getRectangle(ref Vector2 center, ref Point size, out Rectangle rectangle)
        {
            rectangle = new Rectangle((int)center.X - size.X / 2, (int)center.Y - size.Y / 2, size.X, size.Y);
        }

        public static Rectangle getRectangle(Vector2 center, TextureHandle texture)
        {
            return getRectangle(center, new Point(texture.Width, texture.Height));
        }

        public static Rectangle getRectangle(Point center, TextureHandle texture)
        {
            return getRectangle(getVector2(center), new Point(texture.Width, texture.Height));
        }

        /// <summary>
        /// Width and height are scaled and then truncated, so 10 × 1.55 = 15.5 becomes 15.
        /// </summary>
        public static Rectangle getRectangle(Vector2 center, float width, float height, float scale)
        {
            return getRectangle(center, new Point((int)(width * scale), (int)(height * scale)));
        }

        public static Rectangle getSquare(Vector2 center, int size)
        {
            return getRectangle(center, new Point(size, size));
        }

        /// <summary>
        /// Keeps the size and repositions the rectangle with the same rounding as getRectangle; the
        /// rectangle is a struct copy, so the caller's value is untouched.
        /// </summary>
        public static Rectangle center(Rectangle rectangle, Vector2 location)
        {
            rectangle.X = (int)location.X - rectangle.Width / 2;
            rectangle.Y = (int)location.Y - rectangle.Height / 2;
            return rectangle;
        }

        /// <summary>
        /// Uses float halves, so it is exact for odd sizes: the 5-wide rectangle at X = 8 that
        /// getRectangle built around 10 reports 10.5.
        /// </summary>
        public static Vector2 getCenter(Rectangle rectangle)
        {
            return new Vector2(rectangle.X + rectangle.Width / 2f, rectangle.Y + rectangle.Height / 2f);
        }

        public static Vector2 getCenter(TextureHandle texture)
        {
            return new Vector2(texture.Width / 2f, texture.Height / 2f);
        }

        /// <summary>
        /// The centre relative to the rectangle's own top-left; unlike getCenter, the rectangle's
        /// position is not added.
        /// </summary>
        public static Vector2 getOrigin(Rectangle rectangle)
        {
            return new Vector2(rectangle.Width / 2f, rectangle.Height / 2f);
        }

        /// <summary>
        /// The radius is rounded up, so radius 2.3 gives a 6×6 box that starts 3 left of and 3
        /// above the truncated centre.
        /// </summary>
        public static Rectangle getBoundBox(Vector2 center, float radius)
        {
            int r = (int)Math.Ceiling(radius);
            return new Rectangle((int)center.X - r, (int)center.Y - r, r * 2, r * 2);
        }

        /// <summary>
        /// Flooring the minimum and ceiling the maximum makes the box cover both points. The width
        /// and height are at least 1, so two identical integer points still give a 1×1 box.
        /// </summary>
        public static Rectangle getBoundBox(Vector2 a, Vector2 b)
        {
            int left = (int)Math.Floor(Math.Min(a.X, b.X));
            int top = (int)Math.Floor(Math.Min(a.Y, b.Y));
            int right = (int)Math.Ceiling(Math.Max(a.X, b.X));
            int bottom = (int)Math.Ceiling(Math.Max(a.Y, b.Y));
            return new Rectangle(left, top, Math.Max(1, right - left), Math.Max(1, bottom - top));
        }

        /// <summary>
        /// Liang–Barsky clipping. The segment is start + t·(end − start) for t in [0, 1], and each
        /// rectangle edge in turn narrows [t0, t1]. An edge that empties the interval means there
        /// is no overlap. Right and Bottom are X+Width and Y+Height, so touching those edges still
        /// counts.
        /// </summary>
        public static bool isIntersecting(Vector2 start, Vector2 end, Rectangle rectangle)
        {
            float t0 = 0f;
            float t1 = 1f;
            float dx = end.X - start.X;
            float dy = end.Y - start.Y;
            if (!clipLine(-dx, start.X - rectangle.Left, ref t0, ref t1) ||
                !clipLine(dx, rectangle.Right - start.X, ref t0, ref t1) ||
                !clipLine(-dy, start.Y - rectangle.Top, ref t0, ref t1) ||
                !clipLine(dy, rectangle.Bottom - start.Y, ref t0, ref t1))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// p is how fast the segment moves out past this edge, and q is how far inside start lies.
        /// When p is 0 the segment runs parallel to the edge and is rejected only when start is
        /// outside it. For p &lt; 0 the segment enters at t = q/p, which raises t0; for p &gt; 0 it
        /// leaves there, which lowers t1. The edge fails once t0 would pass t1.
        /// </summary>
        private static bool clipLine(float p, float q, ref float t0, ref float t1)
        {
            if (p == 0)
            {
                return q >= 0;
            }
            float r = q / p;
            if (p < 0)
            {
                if (r > t1)
                {
                    return false;
                }
                if (r > t0)
                {
                    t0 = r;
                }
            }
            else
            {
                if (r < t0)
                {
                    return false;
                }
                if (r < t1)
                {
                    t1 = r;
                }
            }
            return true;
        }

        /// <summary>
        /// The corners go top-left, top-right, bottom-right, bottom-left, clockwise on screen, and
        /// rebuild runs once all four are in.
        /// </summary>
        public static Polygon getPolygon(Rectangle rectangle)
        {
            Polygon polygon = Polygon.create();
            polygon.Points.Add(new Vector2(rectangle.Left, rectangle.Top));
            polygon.Points.Add(new Vector2(rectangle.Right, rectangle.Top));
            polygon.Points.Add(new Vector2(rectangle.Right, rectangle.Bottom));
            polygon.Points.Add(new Vector2(rectangle.Left, rectangle.Bottom));
            polygon.rebuild();
            return polygon;
        }

        #endregion

        #region World and screen

        public static float calcZShift(float zLocation)
        {
            return zLocation * Constants.COS_DEGREE_30;
        }

        /// <summary>
        /// Subtracts the camera's top-left and scales by zoom; location is passed by ref but not
        /// changed. With top-left (100,50) and zoom 2, world (110,60) gives (20,20), and
        /// convertScreenToWorldLocation maps it back with 20/2 + 100 = 110.
        /// </summary>
        public static Vector2 convertWorldToScreenLocation(ref Vector2 location)
        {
            Vector2 topLeft = Camera.getTopLeftLocation();
            return new Vector2((location.X - topLeft.X) * Camera.Zoom, (location.Y - topLeft.Y) * Camera.Zoom);
        }

        public static Vector2 convertScreenToWorldLocation(Vector2 location)
        {
            Vector2 topLeft = Camera.getTopLeftLocation();
            return new Vector2(location.X / Camera.Zoom + topLeft.X, location.Y / Camera.Zoom + topLeft.Y);
        }

        public static Vector2 screenToWorldLocation(Vector2 location)
        {
            return convertScreenToWorldLocation(location);
        }

        /// <summary>
        /// Only the top-left corner goes through the location conversion; the width and height are
        /// scaled and truncated separately.
        /// </summary>
        public static Rectangle convertWorldToScreenArea(Rectangle area)
        {
            Vector2 location = new Vector2(area.X, area.Y);
            location = convertWorldToScreenLocation(ref location);
            return new Rectangle((int)location.X, (int)location.Y, (int)(area.Width * Camera.Zoom), (int)(area.Height * Camera.Zoom));
        }

        public static Rectangle worldToScreenArea(Rectangle area)
        {
            return convertWorldToScreenArea(area);
        }

        /// <summary>
        /// Measures from the camera's location rather than its top-left, scales the offset by zoom
        /// times parallax and places it relative to the screen centre. A parallax of 1 moves with
        /// the world, while 0 pins the point to the screen centre.
        /// </summary>
        public static Vector2 worldToScreenParallax(Vector2 location, float parallax)
        {
            Vector2 offset = (location - Camera.getLocation()) * (Camera.Zoom * parallax);
            return new Vector2(Camera.WIDTH / 2f + offset.X, Camera.HEIGHT / 2f + offset.Y);
        }

        /// <summary>
        /// Math.Round rounds halves to even, so for a grid size s, X = s/2 snaps to 0 and X = 1.5s
        /// snaps to 2s.
        /// </summary>
        public static Vector2 snapToClosestGridCorner(Vector2 location)
        {
            float size = World.GRID_SQUARE_SIZE;
            return new Vector2((float)Math.Round(location.X / size) * size, (float)Math.Round(location.Y / size) * size);
        }

        /// <summary>
        /// Maps the point to diamond coordinates a = x/w + y/h and b = x/w − y/h, rounds each, then
        /// inverts with x = (a+b)w/2 and y = (a−b)h/2, giving diamond cells w wide and h tall.
        /// </summary>
        public static Vector2 snapToIsometricGridCenter(Vector2 location)
        {
            float width = World.GRID_SQUARE_SIZE;
            float height = World.HALF_GRID_SQUARE_SIZE;
            double a = Math.Round(location.X / width + location.Y / height);
            double b = Math.Round(location.X / width - location.Y / height);
            return new Vector2((float)((a + b) * width / 2.0), (float)((a - b) * height / 2.0));
        }

        #endregion

        #region Colors

        /// <summary>
        /// The opacity is clamped to [0, 1] and truncated to a byte, so 0.999 gives 254 and only 1
        /// gives 255. Only alpha changes.
        /// </summary>
        public static Color setOpacity(Color color, float opacity)
        {
            color.A = (byte)(MathHelper.Clamp(opacity, 0f, 1f) * 255f);
            return color;
        }

        public static Color getColor(Color color, float opacity)
        {
            return setOpacity(color, opacity);
        }

        public static Color setRed(Color color, float fraction)
        {
            color.R = (byte)(MathHelper.Clamp(fraction, 0f, 1f) * 255f);
            return color;
        }

        public static Color setGreen(Color color, float fraction)
        {
            color.G = (byte)(MathHelper.Clamp(fraction, 0f, 1f) * 255f);
            return color;
        }

        public static Color setBlue(Color color, float fraction)
        {
            color.B = (byte)(MathHelper.Clamp(fraction, 0f, 1f) * 255f);
            return color;
        }

        /// <summary>
        /// A per-channel product in [0, 1], alpha included, so white leaves the other colour as it
        /// is and a channel at 0.5 halves the matching channel.
        /// </summary>
        public static Color multiplyColors(Color a, Color b)
        {
            return new Color(a.ToVector4() * b.ToVector4());
        }

        /// <summary>
        /// Blends from the weighted grey toward the original colour. Saturation 0 gives grey (pure
        /// red becomes 0.299 in each channel) and 1 gives the original; values above 1 push away
        /// from grey and are clamped to [0, 1]. Alpha is kept.
        /// </summary>
        public static Color saturateColor(Color color, float saturation)
        {
            Vector4 v = color.ToVector4();
            float grey = v.X * 0.299f + v.Y * 0.587f + v.Z * 0.114f;
            Vector3 rgb = Vector3.Lerp(new Vector3(grey), new Vector3(v.X, v.Y, v.Z), saturation);
            return new Color(new Vector4(Vector3.Clamp(rgb, Vector3.Zero, Vector3.One), v.W));
        }

        /// <summary>
        /// An amount of 0 keeps the colour and 1 gives full grey.
        /// </summary>
        public static Color desaturateColor(Color color, float amount)
        {
            return saturateColor(color, 1f - amount);
        }

        #endregion
    }
}
