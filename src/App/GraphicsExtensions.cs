using System;
using System.Collections.Generic;
using System.Drawing;
using PelreLia.App;
using PelreLia.App.Controls;
using PelreLia.Util;
using Math = System.Math;

namespace PelreLia.App
{
    /// <summary>
    /// RectangleF is a struct, so the non-ref helpers below return changed copies and leave the
    /// caller's value untouched.
    /// </summary>
    internal static class GraphicsExtensions
    {
        // Conditionally invoke FillRectangle or DrawRectangle from a single call
        public static void DrawOrFillRectangle(this Graphics g, Pen pen, Brush brush, RectangleF rect, bool condition)
        {
            // The outline is drawn in both cases; condition only adds the fill underneath it.
            if (condition) g.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
            g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        // A simple extension to use RectangleF instead of separate x,y,w,h values
        public static void DrawRectangle(this Graphics g, Pen pen, RectangleF rect)
        {
            g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        // A simple extension to use RectangleF instead of separate x,y,w,h values
        public static void FillRectangle(this Graphics g, Brush brush, RectangleF rect)
        {
            g.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        // A simple extension to inflate the clip for a secific direction without building a new Region
        public static void SetClipInflated(this Graphics g, RectangleF clipRect, float x, float y)
        {
            // Inflate grows each side, so width grows by 2*x and height by 2*y: 100x50 with (5,0)
            // becomes 110x50 starting 5 further left. The clip is replaced, not intersected, and
            // the caller's rectangle is a copy.
            clipRect.Inflate(x, y);
            g.Clip = new Region(clipRect);
        }

        // roundRect Helper for creating rounded paths
        public static System.Drawing.Drawing2D.GraphicsPath RoundedRect(
            RectangleF rect, float radius, Sides sides)
        {
            // If radius is too big, it splits into ugly shapes
            radius = Math.Min(radius, Math.Min(rect.Width * 0.5f, rect.Height * 0.5f));

            // After the clamp a 40x10 rect with radius 8 gets radius 5 and diameter 10, so the
            // arcs on each short side meet.
            var diameter = radius * 2f;
            // The returned path is new and owned by the caller. Sides are visited clockwise from
            // the top; a missing side ends the figure with StartFigure, so the next side starts a
            // new figure instead of stroking the gap.
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            var tlRect = new RectangleF(rect.X, rect.Y, diameter, diameter);
            var trRect = new RectangleF(rect.Right - diameter, rect.Y, diameter, diameter);
            var brRect = new RectangleF(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter);
            var blRect = new RectangleF(rect.X, rect.Bottom - diameter, diameter, diameter);

            // AddArc w/zero radius makes an ugly point, if doing any line hack, best to pick the corner of side the others connect to

            if (sides.HasFlag(Sides.Top))
            {
                if (sides.HasFlag(Sides.Left))
                {
                    // Below a radius of 1 each corner is a zero-length line at its corner box's
                    // origin instead of an arc.
                    if (radius >= 1) { path.AddArc(tlRect, 180, 90f); }
                    else { path.AddLine(tlRect.Location, tlRect.Location); } // good top left corner hack
                }
                else { path.AddLine(rect.X, rect.Y, rect.X, rect.Y); }
                
                if (sides.HasFlag(Sides.Right))
                {
                    if (radius >= 1) { path.AddArc(trRect, 270f, 90f); }
                    else { path.AddLine(trRect.Location, trRect.Location); } // good top right corner hack
                }
                else { path.AddLine(rect.Right, rect.Y, rect.Right, rect.Y); path.StartFigure(); } // lame, but Line/StartFigure doesn't render
            }
            if (sides.HasFlag(Sides.Right))
            {
                // When the top side was skipped, begin this side at the top-right point so it does
                // not join earlier points.
                if (!sides.HasFlag(Sides.Top)) { path.AddLine(rect.Right, rect.Y, rect.Right, rect.Y); } // dumb Close/Line connects start to end

                if (sides.HasFlag(Sides.Bottom))
                {
                    if (radius >= 1) { path.AddArc(brRect, 0f, 90); }
                    else { path.AddLine(brRect.Location, brRect.Location); } // good bottom right corner hack
                }
                else { path.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom); path.StartFigure(); } // lame, but Line/StartFigure doesn't render 
            }
            if (sides.HasFlag(Sides.Bottom))
            {
                if (!sides.HasFlag(Sides.Right)) { path.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom); } // dumb Close/Line connects start to end

                if (sides.HasFlag(Sides.Left))
                {
                    if (radius >= 1) { path.AddArc(blRect, 90, 90); }
                    else { path.AddLine(blRect.Location, blRect.Location); } // good bottom left corner hack
                }
                else { path.AddLine(rect.X, rect.Bottom, rect.X, rect.Bottom); path.StartFigure(); } // lame, but Line/StartFigure doesn't render 
            }
            if (sides.HasFlag(Sides.Left))
            {
                if (!sides.HasFlag(Sides.Bottom)) { path.AddLine(rect.X, rect.Bottom, rect.X, rect.Bottom); } // dumb Close/Line connects start to end
                
                // With the top side present, the left side ends at Y + radius, where the top-left
                // arc began.
                if (sides.HasFlag(Sides.Top)) { path.AddLine(rect.X, rect.Y + radius, rect.X, rect.Y + radius); }
                else { path.AddLine(rect.X, rect.Y, rect.X, rect.Y); } // dumb Close/Line connects start to end
            }

            // Figures are left open: DrawPath strokes only the added segments, while FillPath
            // closes each figure implicitly.
            return path;
        }

        // drawRoundedRect Helper for roundRect Helper for rounded path
        public static void DrawRoundedRectangle(this Graphics g, Pen pen, RectangleF bounds, float radius, 
            Sides sides = Sides.Top | Sides.Right | Sides.Bottom | Sides.Left)
        {
            // Abs first so a rectangle with negative width or height still yields a valid path.
            g.DrawPath(pen, RoundedRect(bounds.Abs(), radius, sides));
        }

        // fillRoundedRect Helper for roundRect Helper for rounded path
        public static void FillRoundedRectangle(this Graphics g, Brush brush, RectangleF bounds, float radius)
        {
            g.FillPath(brush, RoundedRect(bounds.Abs(), radius, Sides.Top | Sides.Right | Sides.Bottom | Sides.Left));
        }

        // Draw rectangle with any combination of sides
        public static void DrawRectangle(this Graphics g, Pen pen, RectangleF bounds, Sides sides)
        {
            // Radius 0 makes every corner a zero-length line, giving square corners on only the
            // chosen sides.
            g.DrawPath(pen, RoundedRect(bounds.Abs(), 0f, sides));
        }

        // Simple extension around Line
        public static void DrawLine(this Graphics g, Pen pen, Line line)
        {
            g.DrawLine(pen, line.Start, line.End);
        }

        // Simple extension around LineF
        public static void DrawLine(this Graphics g, Pen pen, LineF line)
        {
            g.DrawLine(pen, line.Start, line.End);
        }

        // Draw 1/4 of plus shape that is made to be exactly filled or attached to edge of a RectangleF
        public static void DrawArrowHead(this Graphics g, Brush brush, RectangleF rect, Sides side)
        {
            // Each flag fills one triangle whose tip touches the middle of that edge and whose
            // base runs through the centre, 2*offset long; several flags combine.
            var left = rect.X;
            var top = rect.Y;
            var right = left + rect.Width;
            var bottom = top + rect.Height;
            var centerX = left + rect.Width * 0.5f;
            var centerY = top + rect.Height * 0.5f;
            // ReSharper disable once PossibleLossOfFraction
            var offset = Math.Min(rect.Width, rect.Height) * 0.5f;

            var points = new[]
            {
                new PointF(centerX, top),            new PointF(centerX + offset, centerY), new PointF(centerX, centerY - offset),
                new PointF(right, centerY),          new PointF(centerX, centerY + offset), new PointF(centerX + offset, centerY),
                new PointF(centerX, bottom),         new PointF(centerX - offset, centerY), new PointF(centerX, centerY + offset),
                new PointF(left, centerY),           new PointF(centerX, centerY - offset), new PointF(centerX - offset, centerY),
            };
            // A 20x10 rect at 0,0 gives centre (10,5) and offset 5, so Right fills (10,0), (20,5),
            // (10,10).
            if (side.HasFlag(Sides.Right)) g.FillPolygon(brush, new []{points[10], points[3], points[8]});
            if (side.HasFlag(Sides.Bottom)) g.FillPolygon(brush, new[] {points[1], points[6], points[11]});
            if (side.HasFlag(Sides.Left)) g.FillPolygon(brush, new[] { points[2], points[4], points[9] });
            if (side.HasFlag(Sides.Top)) g.FillPolygon(brush, new[] { points[5], points[7], points[0] });
        }

        // Draws a String, picking icon font if there is one character and it's a glyph
        public static void DrawString(this Graphics g, string s, Font font, Font fa, Brush brush, RectangleF layoutRectangle, 
            StringFormat format, StringFormat faFormat = null)
        {
            // A single character at or above U+F000 is drawn with fa; faFormat falls back to
            // format when null. Empty strings use font; s must not be null.
            if (s.Length == 1 && s[0] >= 0xf000) g.DrawString(s, fa, brush, layoutRectangle, faFormat ?? format);
            else g.DrawString(s, font, brush, layoutRectangle, format);
        }

        // Draws a String and modifies it's layout Rectangle so successive calls will flow horizontally.
        // Default behavior is to only offset for X changes since it's cleaner.
        // Ex: Use for text fields made of icons and words by letting the string draw as large as it needs to fit.
        public static void DrawString(this Graphics g, string s, Font font, Brush brush, ref RectangleF layoutRectangle, 
            bool offsetX = false, bool offsetY = true)
        {
            // Measured with the same format as the draw, so the shift matches what was drawn.
            var size = g.MeasureString(s, font, layoutRectangle.Size, StringFormats.TOP_LEFT_BOX);
            g.DrawString(s, font, brush, layoutRectangle, StringFormats.TOP_LEFT_BOX);

            // With the defaults only Y moves: text measured 18 high in a 100-high rect moves it
            // down 18 and leaves a height of 82.
            layoutRectangle.Offset(offsetX ? size.Width : 0, offsetY ? size.Height : 0);
            if (offsetX) layoutRectangle.Width -= size.Width;
            if (offsetY) layoutRectangle.Height -= size.Height;
        }

        // Draws two strings one after another and modifies rectangles so successive calls will flow horizontally.
        // Ex: Can be chained to print long label then shorter value properly even if value is blank on startup.
        public static void DrawStrings(this Graphics g, string s1, string s2, Font font1, Font font2, Brush brush1, Brush brush2,
            ref RectangleF rect1, ref RectangleF rect2)
        {
            var size1 = g.MeasureString(s1, font1, rect1.Size, StringFormats.TOP_LEFT_BOX);
            g.DrawString(s1, font1, brush1, rect1, StringFormats.TOP_LEFT_BOX);

            var size2 = g.MeasureString(s2, font2, rect2.Size, StringFormats.TOP_LEFT_BOX);
            g.DrawString(s2, font2, brush2, rect2, StringFormats.TOP_LEFT_BOX);

            // Both rectangles move by the taller string so the two rows stay aligned even when one
            // string is short or blank.
            var height = Math.Max(size1.Height, size2.Height);
            rect1.Offset(0, height);
            rect2.Offset(0, height);
            rect1.Height -= height;
            rect2.Height -= height;
        }

        // Draws several strings one after another and modifies rectangles so successive calls will flow horizontally.
        // Currently uses fa if s1 is a single icon char or if s2 is a single icon char.
        public static void DrawStrings(this Graphics g, string[] s1, string s2, Font font1, Font fa, Font font2, Brush brush1, Brush brush2,
            ref RectangleF rect1, ref RectangleF rect2)
        {
            var total = SizeF.Empty;
            var subRect = rect1;
            foreach (var s in s1)
            {
                // Each piece is measured with font1 even when drawn with fa, and that width sets
                // where the next piece starts.
                var size = g.MeasureString(s, font1, subRect.Size, StringFormats.TOP_LEFT_BOX);
                var font = s.Length == 1 && s[0] >= 0xf000 ? fa : font1;
                g.DrawString(s, font, brush1, subRect, StringFormats.TOP_LEFT_BOX);
                total.Width += size.Width;
                // Holds the last piece's height, not the tallest.
                total.Height = size.Height;
                subRect.Offset(size.Width, 0);
            }

            var size2 = g.MeasureString(s2, font2, rect2.Size, StringFormats.TOP_LEFT_BOX);
            g.DrawString(s2, font2, brush2, rect2, StringFormats.TOP_LEFT_BOX);

            // Both rows advance together, as in the two-string overload.
            var height = Math.Max(total.Height, size2.Height);
            rect1.Offset(0, height);
            rect2.Offset(0, height);
            rect1.Height -= height;
            rect2.Height -= height;
        }

        // Draws a string, shifting rect if more strings are to be displayed, 
        // switching from passed font to fa when args are only 1 icon string.
        // Use StringFormats properties placed inline as args for custom behavior on subsequent args ... and/or pass inline Brushes.
        // Returns the tallest height drawn.
        public static float DrawStringEx(this Graphics g, RectangleF rect, Font font, Brush brush, params object[] args)
        {
            // rect is passed by value here, so the ref overload's shifts never reach the caller.
            return DrawStringEx(g, ref rect, font, brush, (IEnumerable<object>)args);
        }

        // Draws a string, shifting rect if more strings are to be displayed, 
        // switching from passed font to fa when args are only 1 icon string.
        // Use StringFormats properties placed inline as args for custom behavior on subsequent args ... and/or pass inline Brushes.
        // Returns the tallest height drawn.
        public static float DrawStringEx(this Graphics g, ref RectangleF rect, Font font, Brush brush, params object[] args)
        {
            return DrawStringEx(g, ref rect, font, brush, (IEnumerable<object>)args);
        }

        // Draws a string, shifting rect if more strings are to be displayed, 
        // switching from passed font to fa when args are only 1 icon string.
        // Use StringFormats properties placed inline as args for custom behavior on subsequent args ... and/or pass inline Brushes.
        // Returns the tallest height drawn.
        public static float DrawStringEx(this Graphics g, RectangleF rect, Font font, Brush brush, IEnumerable<object> args)
        {
            // The ref call shifts only this local copy.
            return DrawStringEx(g, ref rect, font, brush, args);
        }

        // Draws a string, shifting rect if more strings are to be displayed, 
        // switching from passed font to fa when args are only 1 icon string.
        // Use StringFormats properties placed inline as args for custom behavior on subsequent args ... and/or pass inline Brushes.
        // Returns the tallest height drawn.
        public static float DrawStringEx(this Graphics g, ref RectangleF rect, Font font, Brush brush, IEnumerable<object> args)
        {
            // Args are read in order: a Font, Brush or StringFormat replaces the current one for
            // all later args and draws nothing, null is skipped, anything else is drawn via
            // ToString. rect moves only along X.
            var format = StringFormats.TOP_LEFT_BOX;

            // Create vars to keep track as we go
            var maxHeight = 0f;

            foreach (var arg in args)
            {
                if (arg is Font localFont) { font = localFont; continue; }
                if (arg is Brush localBrush) { brush = localBrush; continue; }
                if (arg is StringFormat localFormat) { format = localFormat; continue; }
                if (arg is null) continue;

                var s = arg.ToString();
                var isIcon = s.Length == 1 && s[0] >= 0xf000;
                // Icons use FontAwesome at 1.2x the current size in pixels; a new Font is built
                // for each icon argument.
                var usingFont = isIcon ? new Font(Fonts.FontAwesome, font.Size * 1.2f, font.Style, GraphicsUnit.Pixel) : font;
                var size = g.MeasureString(s, usingFont, rect.Size, format);
                g.DrawString(s, usingFont, brush, rect, format);

                if (size.Height > maxHeight) maxHeight = size.Height;
                // Icons advance by 85% of their measured width to tighten spacing, so 20 wide
                // advances 17.
                rect.Offset(isIcon ? size.Width * 0.85f : size.Width, 0);
            }

            // The tallest measured piece, or 0 when nothing was drawn.
            return maxHeight;
        }

        /// <summary>
        /// Negative sizes are normalized by moving the origin: X=10, Width=-4 becomes X=6, Width=4.
        /// </summary>
        public static RectangleF Abs(this RectangleF rect)
        {
            if (rect.Width >= 0 && rect.Height >= 0) return rect;

            var x = rect.Width < 0 ? rect.X + rect.Width : rect.X;
            var y = rect.Height < 0 ? rect.Y + rect.Height : rect.Y;
            return new RectangleF(x, y, Math.Abs(rect.Width), Math.Abs(rect.Height));
        }

        public static RectangleF WithWidth(this RectangleF rect, float width)
        {
            rect.Width = width;
            return rect;
        }

        public static RectangleF WithHeight(this RectangleF rect, float height)
        {
            rect.Height = height;
            return rect;
        }

        /// <summary>
        /// Keeps the width and moves X so that Right equals right.
        /// </summary>
        public static RectangleF WithRight(this RectangleF rect, float right)
        {
            rect.X = right - rect.Width;
            return rect;
        }

        public static RectangleF WithBottom(this RectangleF rect, float bottom)
        {
            rect.Y = bottom - rect.Height;
            return rect;
        }

        /// <summary>
        /// The left edge moves right and Right stays fixed; a width larger than the rect gives a
        /// negative Width.
        /// </summary>
        public static RectangleF SquishLeft(this RectangleF rect, float width)
        {
            rect.X += width;
            rect.Width -= width;
            return rect;
        }

        public static RectangleF SquishTop(this RectangleF rect, float height)
        {
            rect.Y += height;
            rect.Height -= height;
            return rect;
        }

        public static bool ContainsX(this RectangleF rect, float x)
        {
            // Inclusive at both edges.
            return rect.X <= x && rect.Right >= x;
        }

        public static float HalfWidth(this RectangleF rect)
        {
            return rect.Width * 0.5f;
        }

        public static float HalfHeight(this RectangleF rect)
        {
            return rect.Height * 0.5f;
        }

        public static float MidX(this RectangleF rect)
        {
            return rect.X + rect.Width * 0.5f;
        }

        public static float MidY(this RectangleF rect)
        {
            return rect.Y + rect.Height * 0.5f;
        }
    }
}
