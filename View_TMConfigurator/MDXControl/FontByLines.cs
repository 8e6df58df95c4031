/*
 * Turns text into Line2D segments by looking up, for each character, a polyline glyph on a grid 3
 * units wide (X 0..3) and 6 high (Y 0..6, with 6 at the top), then scaling that grid. Each
 * GetLines overload first gathers the glyphs through CharToPointPair, whose static cache every
 * instance shares. It then derives one segment width from the total grid width of the text and one
 * segment height from the drawing height, and places the glyphs one by one with
 * PointPairsToLineLists. That call reports each glyph's width back through a ref argument, and the
 * position steps back by that width plus NrGapsBetweenChars. Line type, line width and colour are
 * copied onto every line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Point = System.Drawing.Point;

namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
    /// <summary>
    /// Klass för att skapa linjerad text. Linjerna ritas som Line2D. 
    /// Det finns tabeller för tecknen. Ange: Färg, avstånd mellan tecknen (padding) 
    /// och linjetyp.
    /// </summary>
    public class FontByLines
    {
        /// <summary>
        /// Colour given to every line by GetLines(string, PointF); the constructor does not set it,
        /// while the other overloads take their colour as an argument.
        /// </summary>
        public ColorWrapper ColorWrapper { get; set; }

        // Höjd för 1 rad tecken
        public float DrawingHeight { get; set; }
        // Max bredden för en rad tecken
        public float DrawingWidth { get; set; }

        /// <summary>
        /// Cache med linjer för att göra det möjligt att rita siffror och bokstäver.
        /// Alla tecken ritas inom ett rutnät på 3 * 6 rutor, dvs med linjer inom detta.
        /// </summary>
        private static Dictionary<char, List<PointPair>> pointPairListDictionary = new Dictionary<char, List<PointPair>>();

        // Efter varje tecken: Nr av Segment platssom sätts inom
        public int NrGapsBetweenChars { get; set; }

        // Linjetyp
        public LineTypes LineType { get; set; }

        // Linjebredd
        public float LineWidth { get; set; }

        /// <summary>
        /// When true, GetLines moves the start forward by half the estimated text width, so the
        /// text, which is laid out backwards from there, ends up centred on the given coordinate
        /// instead of starting at it.
        /// </summary>
        public bool AlignCenter { get; set; }

        /// <summary>
        /// Defaults: one grid unit between characters, height 5 and maximum width 3 for the PointF
        /// overload, line width 1 and centring on; the given line type is used for every Line2D
        /// created.
        /// </summary>
        public FontByLines(LineTypes lineType)
        {
            NrGapsBetweenChars = 1;
            DrawingHeight = 5;
            DrawingWidth = 3;
            LineWidth = 1;
            AlignCenter = true;
            LineType = lineType;
        }

        /// <summary>
        /// Draws the '@' glyph at a fixed size: one character spans 3 grid units, so the segment
        /// width becomes min(1.2, 1.2 / 3) = 0.4 and the row height 3.6 / 6 = 0.6, giving a shape
        /// 0.8 wide (the glyph reaches X = 2) and 3.6 high.
        /// </summary>
        internal List<Line2D> GetLinesSpeaker(float xOffset, float yOffset, ColorWrapper colorWrapper)
        {
            return GetLines("@", xOffset, yOffset, 3.6f, 1.2f, 1.2f, colorWrapper);
        }

        /// <summary>
        /// ritar aktuell sträng med aktuella parametrar som t ex Drawingheigt och linetype
        /// </summary>
        /// <param name="inputString"> ascii-sträng att skriva ut</param>
        /// <param name="startPosition">position i faceplate som ska vara position för di sista tecknet</param>
        /// <returns>List[Line2D] för att ritas ut av anv.</returns>
        public List<Line2D> GetLines(String inputString, PointF startPosition)
        {

            // DrawingWidth serves both as maximum total width and as wished segment width, so for
            // any non-empty text the segment width ends up as DrawingWidth divided by the grid
            // width, e.g. 3 / 7 for two characters with one gap.
            return GetLines(inputString, startPosition.X, startPosition.Y, DrawingHeight, DrawingWidth, DrawingWidth, ColorWrapper);
        }


        /// <summary>
        /// Beräknar segmentbredden så att texten ryms inom maxDrawingWidth,
        /// dock aldrig större än segWidth.
        /// </summary>
        /// <param name="segWidth">önskad bredd för ett segment</param>
        public List<Line2D> GetLines(String inputString, float startPositionX, float startPositionY, float drawingHeight, float maxDrawingWidth, float segWidth, ColorWrapper colorWrapper)
        {
            // Works in two passes: all glyphs are fetched first so the grid width of the whole
            // text is known, then each glyph is placed. Width runs along -Y and height along +X: a
            // grid point (gx, gy) lands at (startPositionX + gy * segHeight, yStartPos - gx *
            // segWidth).
            List<Line2D> retList = new List<Line2D>();

            List<List<PointPair>> listOfPointPairLists = new List<List<PointPair>>();
            int nrWidthSegments = 0;

            foreach(char c in inputString)
            {
                List<PointPair> chrPP = CharToPointPair(c); 
                nrWidthSegments += GetNrWidthSegments(chrPP);
                listOfPointPairLists.Add(chrPP);
            }
            // Assumes every character is 3 units wide plus the gaps between them: "12" with one
            // gap gives 2 * 3 + 1 * 1 = 7. Narrower glyphs such as '1', which reaches only X = 2,
            // still count as 3 here.
            int nrWidthOfTextGreaterOrEqualWithMaximumWidth = inputString.Length * 3 + (inputString.Length - 1) * NrGapsBetweenChars;
            int nrHeightSegments = 6;

            // Largest segment width that keeps the text inside maxDrawingWidth, e.g. 3 / 7 ≈ 0.43
            // for the example above.
            float maxSegWidth = maxDrawingWidth / nrWidthOfTextGreaterOrEqualWithMaximumWidth;

            // The caller's segWidth is only an upper bound: a larger wish is cut down to
            // maxSegWidth, a smaller one is kept and the text then stays narrower than
            // maxDrawingWidth.
            if (segWidth > maxSegWidth)
            {
                segWidth = maxSegWidth;
            }
            // Height is always split into the 6 grid rows, so glyph height does not shrink for
            // longer strings: a height of 5 gives rows of 5 / 6 ≈ 0.83.
            float segHeight = drawingHeight / nrHeightSegments;

            float yStartPos = startPositionY;

            // Align center
            if(AlignCenter)
            {
                // Moves the start up by half the estimated width (3 / 7 * 7 / 2 = 1.5 in the
                // example), because the glyphs are then laid out towards smaller Y.
                yStartPos = yStartPos + segWidth * nrWidthOfTextGreaterOrEqualWithMaximumWidth / (float)2;
            }

            // An empty string yields an empty list, since this loop then never runs.
            foreach (List<PointPair> pPL in listOfPointPairLists)
            {
                // The call overwrites nrWidthSegments with this glyph's own grid width, so the
                // step below uses the actual glyph width rather than the total summed in the first
                // pass.
                List<Line2D> newList = PointPairsToLineLists(pPL, yStartPos, startPositionX, segWidth, segHeight, colorWrapper, ref nrWidthSegments);
                retList.AddRange(newList);
                // Advance by glyph width plus gap units, e.g. (2 + 1) * segWidth after '1' and (3
                // + 1) * segWidth after '0'.
                yStartPos -= (nrWidthSegments + NrGapsBetweenChars) * segWidth;
            }
            return retList;
        }


        /// <summary>
        /// Maps one glyph from grid units to drawing coordinates: grid Y is scaled by segHeight
        /// along +X, grid X by segWidth along -Y, both from the given start. Each Line2D runs from
        /// the pair's EndPoint to its StartPoint. Also sets nrWidthSegments to the glyph's maximum
        /// X for the caller's advance.
        /// </summary>
        private List<Line2D> PointPairsToLineLists(List<PointPair> pointPairList, float yStartPos, float xStartPos, float segWidth, float segHeight, ColorWrapper colorWrapper, ref int nrWidthSegments)
        {
            List<Line2D> ret = new List<Line2D>();

            nrWidthSegments = GetNrWidthSegments(pointPairList);

            foreach (PointPair pP in pointPairList)
            {
                Line2D curLine = new Line2D(LineType);
                curLine.StartPoint = new PointF(xStartPos + pP.EndPoint.Y * segHeight,
                    yStartPos - pP.EndPoint.X * segWidth);
                curLine.EndPoint = new PointF(xStartPos + pP.StartPoint.Y * segHeight,
                    yStartPos - pP.StartPoint.X * segWidth);    
                curLine.ColorWrapper = colorWrapper;
                curLine.Width = LineWidth;
                ret.Add(curLine);
            }
            return ret;
        }

        /// <summary>
        /// Returns the largest X reached by any point of the glyph, i.e. its width in grid units;
        /// an empty list gives 0. For example '1' gives 2, while '0' and the default rectangle give
        /// 3.
        /// </summary>
        private int GetNrWidthSegments(List<PointPair> pointPairList)
        {
            int ret = 0;
            foreach (PointPair pP in pointPairList)
            {
                if (ret < Math.Max(pP.StartPoint.X, pP.EndPoint.X))
                {
                    ret = Math.Max(pP.StartPoint.X, pP.EndPoint.X);
                }
            }
            return ret;
        }
        /// <summary>
        /// Hämtar PointPairs för tecknet ur cachen eller skapar dem. Okända tecken ritas som en rektangel.
        /// </summary>
        private List<PointPair> CharToPointPair(char c)
        {
            // Each glyph is built once per character and kept in the static dictionary shared by
            // all instances; the cached list itself is returned, so a change made to it would
            // change that character everywhere.
            if (pointPairListDictionary.ContainsKey(c))
            {
                return pointPairListDictionary[c];
            }

            List<PointPair> ret = new List<PointPair>();

            // Glyphs are polylines: a segment built from ret.Last().EndPoint continues the
            // previous stroke, while a segment with its own first point starts a new stroke. 'n'
            // and 'o' use only rows 0..3, the others the full height.
            switch (c)
            {
                // 'R': stem from the bottom left up to the top, bowl back to (0, 3), then the leg
                // to the bottom right corner.
                case 'R':
                    ret.Add(new PointPair(new Point(0, 0), new Point(0, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(0, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(3, 0)));
                    break;
                case 'S':
                    ret.Add(new PointPair(new Point(0, 1), new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(3, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(1, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(0, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(0, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(1, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(3, 5)));
                    break;
                case '0':
                    ret.Add(new PointPair(new Point(0, 1), new Point(0, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(1, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(3, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 1)));
                    break;
                case '1':
                    ret.Add(new PointPair(new Point(0, 4), new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(2, 0)));
                    break;
                case '2':
                    ret.Add(new PointPair(new Point(0, 5), new Point(1, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 0)));
                    break;
                case '3':
                    ret.Add(new PointPair(new Point(0, 5), new Point(1, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 3)));
                    // Second stroke of '3' starts at the bowl junction (2, 3) instead of
                    // continuing from (1, 3), where the upper stroke ended.
                    ret.Add(new PointPair(new Point(2, 3), new Point(3, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 1)));
                    break;
                case '4':
                    // '4': diagonal from (1, 6) down to (0, 3), crossbar to (3, 3), then a
                    // separate stem at X = 2 from Y 4 down to 0.
                    ret.Add(new PointPair(new Point(1, 6), new Point(0, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 3)));
                    ret.Add(new PointPair(new Point(2, 4), new Point(2, 0)));
                    break;
                case '5':
                    ret.Add(new PointPair(new Point(3, 6), new Point(0, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint,new Point(0, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 1)));
                    break;
                case '6':
                    ret.Add(new PointPair(new Point(3, 5), new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 2)));
                    break;
                case '7':
                    ret.Add(new PointPair(new Point(0, 6), new Point(3, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 0)));
                    // Separate crossbar stroke at mid-height, from (1, 3) to (3, 3).
                    ret.Add(new PointPair(new Point(1, 3), new Point(3, 3)));
                    break;
                case '8':
                    ret.Add(new PointPair(new Point(0, 5), new Point(1, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 5)));
                    // '8': after the upper loop closes at (0, 5), the lower loop starts afresh at
                    // (2, 3) and returns to it.
                    ret.Add(new PointPair(new Point(2, 3), new Point(3, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    break;
                case '9':
                    ret.Add(new PointPair(new Point(0, 1), new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 6)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 5)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 4)));
                    break;
                case 'n':
                    // 'n': the stem and the arch are two strokes that meet at (0, 3).
                    ret.Add(new PointPair(new Point(0, 0), new Point(0, 3)));
                    ret.Add(new PointPair(new Point(0, 3), new Point(1, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 0)));
                    break;
                case 'o':
                    ret.Add(new PointPair(new Point(2, 3), new Point(3, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 1)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 3)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 3)));
                    break;
                case '@':
                    ret.Add(new PointPair(new Point(1, 4), new Point(0, 4)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 2)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 0)));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(2, 6)));
                    // Closes the outline by returning to the glyph's first point, (1, 4), before
                    // the last segment to (1, 2).
                    ret.Add(new PointPair(ret.Last().EndPoint, ret.First().StartPoint));
                    ret.Add(new PointPair(ret.Last().EndPoint, new Point(1, 2)));
                    break;

                // Any character without its own case, including space and every other letter, is
                // drawn as the outline of the full 3 × 6 cell and cached under its own key like
                // the others.
                default:
                    {
                        ret.Add(new PointPair(new Point(0, 0), new Point(0, 6)));
                        ret.Add(new PointPair(ret.Last().EndPoint,new Point(3, 6)));
                        ret.Add(new PointPair(ret.Last().EndPoint, new Point(3, 0)));
                        ret.Add(new PointPair(ret.Last().EndPoint, new Point(0, 0)));
                        break;
                    }
            }

            // Reached only for characters not yet in the cache, so each key is added once.
            pointPairListDictionary.Add(c, ret);
            return ret;
        }

        /// <summary>
        /// ritar aktuell sträng med aktuella parametrar som t ex Drawingheigt och linetype
        /// </summary>
        /// <param name="inputString"> ascii-sträng att skriva ut</param>
        /// <param name="Position">position i faceplate som ska vara position för di sista tecknet</param>
        /// <param name="segDefWidth">önskad längd för ett segment, används om den är större än 0.1 och mindre än den beräknade maxlängden</param>
        /// <returns>List[Line2D] för att ritas ut av anv.</returns>
        public List<Line2D> GetLines(String inputString, System.Windows.Point Position, Vector drawingHeight, Vector maxDrawingWidth, double segDefWidth, ColorWrapper colorWrapper)
        {
            // Vector variant: drawingHeight and maxDrawingWidth give both size and direction, so
            // the text can run at any angle. The grid-width rule is the same as in the float
            // overload, and Position moves along the width vector from glyph to glyph.
            List<Line2D> retList = new List<Line2D>();

            List<List<PointPair>> listOfPointPairLists = new List<List<PointPair>>();
            int nrWidthSegments = 0;
            foreach (char c in inputString)
            {
                var chrPP = CharToPointPair(c);
                nrWidthSegments += GetNrWidthSegments(chrPP);
                listOfPointPairLists.Add(chrPP);
            }
            int nrWidthOfTextGreaterOrEqualWithMaximumWidth = inputString.Length * 3 + (inputString.Length - 1) * NrGapsBetweenChars;
            int nrHeightSegments = 6;

            Vector maxSegWidth = maxDrawingWidth / nrWidthOfTextGreaterOrEqualWithMaximumWidth;

            // segDefWidth is used only when it lies strictly between 0.1 and the computed maximum;
            // the vector is then rescaled to that length, keeping its direction. Example: a width
            // of length 7 over 7 grid units gives length 1; segDefWidth 0.5 shrinks it to 0.5,
            // while 0.05 or 2 leave it at 1.
            if (0.1 < segDefWidth && segDefWidth < maxSegWidth.Length)
            {
                maxSegWidth = maxSegWidth * segDefWidth / maxSegWidth.Length;
            }
            // One grid row is drawingHeight / 6, pointing the same way as drawingHeight.
            Vector segHeight = drawingHeight / nrHeightSegments;

            // Align center
            if (AlignCenter)
            {
                // Shifts Position forward along the width vector by half the estimated text width;
                // glyphs are then laid out in the opposite direction, which centres the text on
                // the given point.
                Position = Position + maxSegWidth * nrWidthOfTextGreaterOrEqualWithMaximumWidth / 2;
            }

            foreach (List<PointPair> pPL in listOfPointPairLists)
            {
                // As in the float overload, the call sets nrWidthSegments to this glyph's width
                // for the step below.
                List<Line2D> newList = PointPairsToLineLists(pPL, Position, maxSegWidth, segHeight, colorWrapper, ref nrWidthSegments);
                retList.AddRange(newList);
                // Steps back by glyph width plus gap units along the width vector.
                Position -= (nrWidthSegments + NrGapsBetweenChars) * maxSegWidth;
            }
            return retList;
        }

        /// <summary>
        /// A grid point (gx, gy) maps to Position + gy * segHeight - gx * segWidth; unlike the
        /// float overload, each Line2D keeps the pair's own start-to-end direction. Sets
        /// nrWidthSegments to the glyph's width for the caller.
        /// </summary>
        private List<Line2D> PointPairsToLineLists(List<PointPair> pointPairList, System.Windows.Point Position, Vector segWidth, Vector segHeight, ColorWrapper colorWrapper, ref int nrWidthSegments)
        {
            List<Line2D> ret = new List<Line2D>();

            nrWidthSegments = GetNrWidthSegments(pointPairList);

            foreach (PointPair pP in pointPairList)
            {
                System.Windows.Point P1 = Position + segHeight * pP.StartPoint.Y - segWidth * pP.StartPoint.X;
                System.Windows.Point P2 = Position + segHeight * pP.EndPoint.Y - segWidth * pP.EndPoint.X;
                Line2D curLine = new Line2D(LineType);
                // Positions are computed in double and narrowed to float only when the PointF
                // values are created.
                curLine.StartPoint = new PointF((float)P1.X, (float)P1.Y);
                curLine.EndPoint = new PointF((float)P2.X, (float)P2.Y);
                curLine.ColorWrapper = colorWrapper;
                curLine.Width = LineWidth;
                ret.Add(curLine);
            }
            return ret;
        }

        /// <summary>
        /// One segment of a glyph, given by two integer points on the 3 × 6 grid; Point here is
        /// System.Drawing.Point through the alias at the top.
        /// </summary>
        private class PointPair
        {
            public Point StartPoint { get; set; }

            public Point EndPoint { get; set; }

            public PointPair(Point startPoint, Point endPoint)
            {
                StartPoint = startPoint;
                EndPoint = endPoint;
            }
        }
    }
}
