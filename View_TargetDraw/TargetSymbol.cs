/*
 * Draws radar target markers as 2D line strips through a Direct3D Line object. The public Draw
 * overloads pick a shape from the Settings and hand off to one private helper. All helpers but
 * Star build their vertices around the origin, turn them with a Z rotation matrix made from the
 * negated angle, and then shift them by Pos. Closed outlines repeat a transformed vertex at the
 * end so the strip returns to its start. Helpers take half-extents, so a marker spans twice its
 * size on each axis.
 */
using SmartFrame.Basic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Modules.DataPro.UMRR;
using System.Drawing;

namespace SmartFrame.Modules.View.TargetDraw
{
    /// <summary>
    /// Zeichnet ein Ziel
    /// </summary>
    public class TargetSymbol : SmartFrame.Modules.DataPro.UMRR.Helper.TargetSymbol
    {
        /// <summary>
        /// Zeichnet ein Ziel an einer bestimmten Position
        /// </summary>
        /// <param name="line">Objekt für den Vektor, in welchem die Linie gezeichnet werden soll.</param>
        /// <param name="Pos">Position welche mits marker gezeichnet werden soll</param>
        /// <param name="s">Zeichen-Eigenschaften</param>
        public static void Draw(Line line, Vector2 Pos, Settings s)
        {
            // Angle 0 and Y factor 1 give an upright marker whose Y extent equals its X extent.
            Draw(line, Pos, s, 0, 1);
        }

        /// <summary>
        /// Zeichnet ein Ziel an einer bestimmten Position
        /// </summary>
        /// <param name="line">Objekt für den Vektor, in welchem die Linie gezeichnet werden soll.</param>
        /// <param name="Pos">Position welche mits marker gezeichnet werden soll</param>
        /// <param name="s">Zeichen-Eigenschaften</param>
        /// <param name="Angle">Rotationswinkel</param>
        /// <param name="ExtentYFactor">Skalierungsfaktor, wenn der Marker auf der Y-Achse anders groß sein soll wie auf der X-Achse.</param>
        public static new void Draw(Line line, Vector2 Pos, Settings s, double Angle, double ExtentYFactor)
        {
            // The Y extent is the scaled size truncated to int, for example size 10 with factor
            // 1.5 gives 10 by 15. These are half-extents, so a box with that size is 20 wide and
            // 30 high.
            Size size = new Size(s.size, (int)(ExtentYFactor * s.size));

            //Rotieren wir einmal das Target
            switch (s.shape)
            {
                // Shapes not listed here draw nothing, and the return and break statements both
                // end the method because nothing follows the switch.
                case  Shapes.Star:
                    // Star gets the plain s.size and no angle, so ExtentYFactor and Angle have no
                    // effect on it.
                    Star(line, Pos, s.size, s.color);
                    return;
                case  Shapes.Box:
                    Box(line, Pos, size, s.color, Angle);
                    return;
                case  Shapes.Diamond:
                    Diamond(line, Pos, size, s.color, Angle);
                    break;
                case  Shapes.Cross:
                    Cross(line, Pos, size, s.color, Angle);
                    break;
                case  Shapes.XCross:
                    XCross(line, Pos, size, s.color, Angle);
                    break;
                case  Shapes.UpTriangle:
                    UpTriangle(line, Pos, size, s.color, Angle);
                    break;
                case  Shapes.DownTriangle:
                    DownTriangle(line, Pos, size, s.color, Angle);
                    break;
                case  Shapes.Hexagon:
                    Hexagon(line, Pos, size, s.color, Angle);
                    break;
                case  Shapes.Octagon:
                    Octagon(line, Pos, size, s.color, Angle);
                    break;
                case  Shapes.Beam:
                    Beam(line, Pos, size, s.color, Angle);
                    break;
            }
        }

        /// <summary>
        /// Draws a vertical and a horizontal stroke reaching size from Pos, then two diagonals
        /// whose half-extent is cut to two thirds of size by integer math. Star is internal, unlike
        /// the other helpers.
        /// </summary>
        internal static void Star(Line line, Vector2 Pos, int size, Color color)
        {
            // Both ends start at Pos, and each stroke only moves the coordinates it needs.
            Vector2[] PosLine = {Pos, Pos};

            PosLine[0].Y += size;
            PosLine[1].Y -= size;
            line.Draw(PosLine, color);
            // Y was moved by the vertical stroke, so both ends are reset to Pos.Y here for the
            // horizontal stroke.
            PosLine[0].X -= size;
            PosLine[0].Y = Pos.Y;
            PosLine[1].X += size;
            PosLine[1].Y = Pos.Y;
            line.Draw(PosLine, color);
            // Multiplying before dividing limits integer truncation, for example size 5 gives 10/3
            // = 3, whereas 5/3*2 would give 2.
            size *= 2;
            size /= 3;
            PosLine[0].X = Pos.X - size;
            PosLine[0].Y = Pos.Y - size;
            PosLine[1].X = Pos.X + size;
            PosLine[1].Y = Pos.Y + size;
            line.Draw(PosLine, color);
            // The X values of the first diagonal are kept and only Y is swapped, which draws the
            // crossing diagonal.
            PosLine[0].Y = Pos.Y + size;
            PosLine[1].Y = Pos.Y - size;
            line.Draw(PosLine, color);
        }

        private static void Box(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            // The rotation is applied around the origin, before the offset, so the box turns about
            // its own centre rather than about the screen origin.
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[5];

            //Wir wollen eine Box (Viereck) malen.
            //Wir generieren also 5 Vektoren, von denen der Letzte die gleichen Werte
            //wie der Erste hat.
            PosLine[1].X = PosLine[0].X = -size.Width;
            // Corners go (-W,-H), (-W,H), (W,H), (W,-H), so neighbours in the array are neighbours
            // on the rectangle.
            PosLine[2].X = PosLine[3].X = size.Width;
            PosLine[3].Y = PosLine[0].Y = -size.Height;
            PosLine[2].Y = PosLine[1].Y = size.Height;
            // The loop skips the last slot, which is filled with a copy of the already transformed
            // first corner, so no point is rotated or shifted twice.
            for (int i = 0; i < PosLine.Length - 1; i++)
            {
                PosLine[i].TransformCoordinate(r);
                PosLine[i] += Pos;
            }

            PosLine[4] = PosLine[0];
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// The left and right points use half the width and the top and bottom points use the full
        /// height. With 10 by 10 the diamond is 10 wide and 20 high.
        /// </summary>
        private static void Diamond(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[5];

            PosLine[2].Y = PosLine[0].Y = 0;
            PosLine[1].Y = size.Height;
            PosLine[3].Y = -size.Height;
            PosLine[3].X = PosLine[1].X = 0;
            // size is a struct copy, so halving it does not affect the caller. Integer division
            // truncates, for example width 5 becomes 2.
            size.Width /= 2;
            PosLine[0].X = -size.Width;
            PosLine[2].X = size.Width;
            for (int i = 0; i < PosLine.Length - 1; i++)
            {
                PosLine[i].TransformCoordinate(r);
                PosLine[i] += Pos;
            }

            PosLine[4] = PosLine[0];
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// The two strokes are drawn as separate two-point calls because one strip would join the
        /// end of the first stroke to the start of the second.
        /// </summary>
        private static void Cross(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[2];

            PosLine[0].X = 0;
            PosLine[0].Y = size.Height;
            PosLine[1].X = 0;
            PosLine[1].Y = -size.Height;
            PosLine[0].TransformCoordinate(r);
            PosLine[1].TransformCoordinate(r);
            PosLine[0] += Pos;
            PosLine[1] += Pos;
            line.Draw(PosLine, color);
            // The array is reused. The overwritten values replace the transformed ones before they
            // are rotated again.
            PosLine[0].X = size.Width;
            PosLine[0].Y = 0;
            PosLine[1].X = -size.Width;
            PosLine[1].Y = 0;
            PosLine[0].TransformCoordinate(r);
            PosLine[1].TransformCoordinate(r);
            PosLine[0] += Pos;
            PosLine[1] += Pos;
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// Both diagonals run corner to corner across the 2W by 2H box.
        /// </summary>
        private static void XCross(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[2];

            PosLine[0].X = -size.Width;
            PosLine[0].Y = -size.Height;
            PosLine[1].X = size.Width;
            PosLine[1].Y = size.Height;
            PosLine[0].TransformCoordinate(r);
            PosLine[1].TransformCoordinate(r);
            PosLine[0] += Pos;
            PosLine[1] += Pos;
            line.Draw(PosLine, color);
            PosLine[0].X = -size.Width;
            PosLine[0].Y = size.Height;
            PosLine[1].X = size.Width;
            PosLine[1].Y = -size.Height;
            PosLine[0].TransformCoordinate(r);
            PosLine[1].TransformCoordinate(r);
            PosLine[0] += Pos;
            PosLine[1] += Pos;
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// The apex is at (0,H) and the base ends sit at (±W,-H/2).
        /// </summary>
        private static void DownTriangle(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[4];

            PosLine[0].X = 0;
            PosLine[0].Y = size.Height;
            PosLine[1].X = size.Width;
            PosLine[2].X = -size.Width;
            // The halving comes after the apex is set, so the apex keeps the full height. With H
            // 10 the apex is at y 10 and the base at y -5.
            size.Height /= 2;
            PosLine[2].Y = PosLine[1].Y = -size.Height;
            PosLine[0].TransformCoordinate(r);
            PosLine[1].TransformCoordinate(r);
            PosLine[2].TransformCoordinate(r);
            PosLine[0] += Pos;
            PosLine[1] += Pos;
            PosLine[2] += Pos;
            // A fourth vertex, equal to the apex, closes the triangle.
            PosLine[3] = PosLine[0];
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// Mirrors DownTriangle: the apex is at (0,-H) and the base is at y +H/2.
        /// </summary>
        private static void UpTriangle(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[4];

            PosLine[0].X = 0;
            PosLine[0].Y = -size.Height;
            PosLine[1].X = size.Width;
            PosLine[2].X = -size.Width;
            size.Height /= 2;
            PosLine[2].Y = PosLine[1].Y = size.Height;
            PosLine[0].TransformCoordinate(r);
            PosLine[1].TransformCoordinate(r);
            PosLine[2].TransformCoordinate(r);
            PosLine[0] += Pos;
            PosLine[1] += Pos;
            PosLine[2] += Pos;
            PosLine[3] = PosLine[0];
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// Vertices go (-W,h), (0,H), (W,h), (W,-h), (0,-H), (-W,-h), where h is H/1.7.
        /// </summary>
        private static void Hexagon(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[7];

            //Füllen
            PosLine[4].X = PosLine[1].X = 0;
            PosLine[5].X = PosLine[0].X = -size.Width;
            PosLine[2].X = PosLine[3].X = size.Width;
            PosLine[1].Y = size.Height;
            PosLine[4].Y = -size.Height;
            //Wir teilen die Höhe durch 1,7. Mein Mathelehrer wird mir dafür irgendwann eine reinhauen...
            float Height = (float)size.Height / 1.7f;
            PosLine[2].Y = PosLine[0].Y = Height;
            PosLine[5].Y = PosLine[3].Y = -Height;
            //Wir wollen eine 6-Eck (Hexagon) malen.
            //Wir generieren also 7 Vektoren, von denen der Letzte die gleichen Werte
            //wie der Erste hat.

            for (int i = 0; i < PosLine.Length - 1; i++)
            {
                PosLine[i].TransformCoordinate(r);
                PosLine[i] += Pos;
            }

            PosLine[6] = PosLine[0];
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// The eight corners come from a 2W by 2H box with its corners cut. The side edges span
        /// ±0.417 of the matching extent, so W 10 gives X ±4.17 on the top and bottom edges.
        /// </summary>
        private static void Octagon(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[9];
            //Füllen
            PosLine[7].X = PosLine[0].X = -size.Width;
            PosLine[4].X = PosLine[3].X = size.Width;
            float Extent = 0.417f * (float)size.Width;
            PosLine[5].X = PosLine[2].X = Extent;
            PosLine[6].X = PosLine[1].X = -Extent;
            PosLine[2].Y = PosLine[1].Y = size.Height;
            PosLine[5].Y = PosLine[6].Y = -size.Height;
            // Extent is reused with the height for the left and right edges. Vertex order runs
            // clockwise from (-W,e) through the top edge, the right edge and the bottom edge.
            Extent = 0.417f * (float)size.Height;
            PosLine[3].Y = PosLine[0].Y = Extent;
            PosLine[7].Y = PosLine[4].Y = -Extent;

            //Wir wollen eine 8-Eck (Octagon) malen.
            //Wir generieren also 9 Vektoren, von denen der Letzte die gleichen Werte
            //wie der Erste hat.

            for (int i = 0; i < PosLine.Length - 1; i++)
            {
                PosLine[i].TransformCoordinate(r);
                PosLine[i] += Pos;
            }
            PosLine[8] = PosLine[0];
            line.Draw(PosLine, color);
        }

        /// <summary>
        /// The points are a tip at (0,-3.4H), the origin, and two side points at (±W,-1.7H). With H
        /// 10 the tip is at -34 and the sides are at -17.
        /// </summary>
        private static void Beam(Line line, Vector2 Pos, Size size, Color color, double angle)
        {
            Matrix r = Matrix.RotationZ((float)new Angle(-angle).Rad);
            Vector2[] PosLine = new Vector2[5];

            PosLine[1].X = PosLine[0].X = 0;
            PosLine[3].X = -size.Width;
            PosLine[2].X = size.Width;
            PosLine[1].Y = 0;
            PosLine[0].Y = -3.4f * size.Height;
            PosLine[3].Y = PosLine[2].Y = -1.7f * size.Height;
            for (int i = 0; i < PosLine.Length - 1; i++)
            {
                PosLine[i].TransformCoordinate(r);
                PosLine[i] += Pos;
            }

            // The last vertex copies the origin rather than the tip. The strip then runs tip,
            // origin, right, left, origin, which draws a stem plus a closed triangle.
            PosLine[4] = PosLine[1];
            line.Draw(PosLine, color);
        }
    }
}
