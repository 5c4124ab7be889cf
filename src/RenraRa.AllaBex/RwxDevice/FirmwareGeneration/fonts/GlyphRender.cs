using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Controls;

namespace RenraRa.AllaBex.RwxDevice.FirmwareGeneration.fonts
{
    class GlyphRender
    {
        //
        // Draw an image to be embedded in debug message to show that single glyph
        // Draw a box of glyph rectangle (advance X/Y) with glyph image on top (colored
        // according to alpha channel)
        //
        // Some control can be over box - color, baseline, bounding box rectangle 
        //
        public static Image draw(RenderedGlyph g, double renderingEmSize, double baseline, double dpi,
            bool show_box, bool show_baseline, bool show_left, bool show_right, bool show_top, bool show_bottom, bool show_render_area)
        {
            // We're expanding optput area with some padding to make sure image boxes fits into debug message
            int padding = (int)Math.Ceiling(renderingEmSize * 0.1);
            Point start = new Point(padding, padding);
            Size size = new Size();
            size.Width = g.adv_width + padding * 2;
            size.Height = g.adv_height + padding * 2;

            // Offscreen rendering
            DrawingVisual v = new DrawingVisual();
            using (DrawingContext dc = v.RenderOpen())
            {
                // Render target area to visualize actual glyph image spacing and size
                if (show_render_area)
                {
                    dc.DrawGeometry(Brushes.LightPink, null, new RectangleGeometry(new Rect(0,0,size.Width,size.Height)));
                }
                if (show_baseline)
                {
                    dc.DrawGeometry(Brushes.Green, null, new RectangleGeometry(new Rect(0, baseline + start.Y, size.Width, 1)));
                }
                if (show_left)
                {
                    dc.DrawGeometry(Brushes.Blue, null, new RectangleGeometry(new Rect(start.X + g.left, 0, 1, size.Height)));
                }
                if (show_right)
                {
                    dc.DrawGeometry(Brushes.Blue, null, new RectangleGeometry(new Rect(start.X + g.adv_width - g.right, 0, 1, size.Height)));
                }
                if (show_top)
                {
                    dc.DrawGeometry(Brushes.Blue, null, new RectangleGeometry(new Rect(0, g.top + start.Y, size.Width, 1)));
                }
                if (show_bottom)
                {
                    dc.DrawGeometry(Brushes.Blue, null, new RectangleGeometry(new Rect(0, g.adv_height - g.bottom + start.Y, size.Width, 1)));
                }
                if (g.pixels != null)
                {
                    BitmapSource frame = g.getBitmap();

                    dc.PushTransform(new TranslateTransform(g.left + padding, g.top + padding));

                    Rect rectangle = new Rect(new Point(0, 0), new Size(g.bb_width, g.bb_height));
                    if (show_box)
                    {
                        dc.DrawGeometry(Brushes.Black, null, new RectangleGeometry(rectangle));
                    }
                    else
                    {
                        dc.DrawImage(frame, rectangle);
                    }
                    dc.Pop();
                }
            }
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height, dpi, dpi, PixelFormats.Pbgra32);
            rtb.Render(v);

            Image output = new Image();
            output.Source = BitmapFrame.Create(rtb);
            output.Stretch = Stretch.None;
            output.Height = size.Height;
            output.Margin = new Thickness(1,0,0,0);
            output.SnapsToDevicePixels = false;
            return output;
        }

        //
        // Render glyph into characteristic glypth metric values
        //
        public class RenderedGlyph
        {
            // Following values are pixel precise with all rounding applied. Bottom/top/left/right are set according to
            // prior rounding, this differ from original renderer truetype data (not scaled, not rounded)
            //
            // Bottom - distance from advance box top and bounding box top
            // Top    - distance from advance box bottom and bounding box bottom
            // baseline -  bottom pixel of
            // bb_width, bb_height - bounding box size
            // adv_width, adv_height - advance box size
            //
            public int codepoint;
            public double left;
            public double bottom;
            public double top;
            public double right;
            public double baseline;
            public int bb_width;
            public int bb_height;
            public double adv_width;
            public double adv_height;
            public byte[] pixels;

            // Do glyph rendering according to given true type font render using specific size.
            public RenderedGlyph(GlyphTypeface glyphFace, int codePoint, double pixelsPerDip, double renderingEmSize, double hinting)
            {
                ushort glyphIndex = glyphFace.CharacterToGlyphMap[codePoint];
                Geometry glyphGeometry = glyphFace.GetGlyphOutline(glyphIndex, renderingEmSize, hinting);

                double psb = glyphFace.LeftSideBearings[glyphIndex] * renderingEmSize;
                double advance_width = glyphFace.RightSideBearings[glyphIndex] * renderingEmSize;
                double advance_height = glyphFace.BottomSideBearings[glyphIndex] * renderingEmSize;
                double typographic_baseline = glyphFace.Baseline * renderingEmSize;
                double typographic_below_baseline_bb = glyphFace.DistancesFromHorizontalBaselineToBlackBoxBottom[glyphIndex] * renderingEmSize;

                // Compute advance box size
                var glyphAdvance = glyphFace.AdvanceWidths[glyphIndex] * renderingEmSize;
                var advWidth = (int)Math.Ceiling(glyphAdvance);
                var advHeight = (int)Math.Ceiling(renderingEmSize * glyphFace.Height);
                //
                // Compute glyph metrics (in truetype/opertype) units
                //
                // Note: all Y scale values - extend down rather then up due to how they are bound
                //
                var typographic_baseline_to_rendering_bottom = (typographic_baseline + typographic_below_baseline_bb); // typically negative unless rendering is below baseline

                var truetypRenderBottom = typographic_baseline_to_rendering_bottom - glyphGeometry.Bounds.Height;

                var truetypRenderRight = (glyphAdvance - advance_width - psb);
                var truetypRenderLeft = truetypRenderRight - glyphGeometry.Bounds.Width;

                int padding = (int)Math.Ceiling(renderingEmSize * 0.1);

                Point translate = new Point(padding,padding);

                TranslateTransform transform = new TranslateTransform(-psb + padding, typographic_baseline + padding);

                if (!glyphGeometry.IsEmpty())
                { 
                    // Prepare bitmap (offscreen render trasformed geometry into bitmap) using same units to get glyph alpha values
                    var xmin = glyphGeometry.Bounds.X + transform.X;
                    var ymin = glyphGeometry.Bounds.Y + transform.Y;
                    var xmax = glyphGeometry.Bounds.X + glyphGeometry.Bounds.Width + transform.X;
                    var ymax = glyphGeometry.Bounds.Y + glyphGeometry.Bounds.Height + transform.Y;
                    if (ymax > advHeight)
                    {
                    }
                }
                else
                {
                    truetypRenderBottom = 0;
                    truetypRenderLeft = 0;
                }

                if (truetypRenderBottom > typographic_baseline_to_rendering_bottom)
                {
                    throw new InvalidDataException($"char {(char)codePoint} out of bound");
                }

                if (truetypRenderLeft > truetypRenderRight)
                {
                    throw new InvalidDataException($"char {(char)codePoint} out of bound");
                }

                //
                // Bit precision calculation:
                //  - top = (ydistance - adv_height.Y), round it to integer pixels
                //  - x = glyph left bearing (psb), round it to integer pixels
                //
                // Thus each glyph have at least:
                //  - top = (ydistance - adv_height.Y), round it to integer pixels is offset from top
                //  - x = advance_width - (round up to integer pixels) is offset relative to right side
                //
                codepoint = codePoint;
                left = Math.Round(truetypRenderLeft);
                right = Math.Round(truetypRenderRight);
                top = Math.Round(truetypRenderBottom);
                bottom = Math.Round(advHeight - typographic_baseline_to_rendering_bottom);
                baseline = Math.Round(typographic_baseline_to_rendering_bottom + advance_height);

                if (glyphGeometry.IsEmpty())
                {
                    bb_height = 0;
                    bb_width = 0;
                }
                else
                {
                    bb_height = (int)Math.Ceiling(typographic_baseline_to_rendering_bottom - truetypRenderBottom);
                    bb_width = (int)Math.Ceiling(truetypRenderRight - truetypRenderLeft);
                }
                pixels = null;

                //
                // Fixup sizes with zero/negative sizes within the bitmap and compute advWidth/advHeight
                //
                adv_width = advWidth;
                adv_height = advHeight;

                if (bb_width > adv_width)
                {
                    adv_width = bb_width;
                }
                if (bb_height > adv_height)
                {
                    adv_height = bb_height;
                }

                //
                // Fixup top/bottom/left/right to have box precisely on advance width/height
                //
                // in case advance is bigger that geometry the remaining space goes to bottom/right, otherwise
                // top/left are moved back inside the advance box
                //

                if (bb_height + top + bottom != adv_height)
                {
                    double newBottom = adv_height - bb_height - top;
                    if (newBottom < 0)
                    {
                        newBottom = 0;
                        top = adv_height - bb_height;
                    }
                    bottom = newBottom;
                }
                if (bb_width + left + right != adv_width)
                {
                    double newRight = adv_width - bb_width - left;
                    if (newRight < 0)
                    {
                        newRight = 0;
                        left = adv_width - bb_width;
                    }
                    right = newRight;
                }

                if (!glyphGeometry.IsEmpty())
                {
                    // Prepare bitmap (offscreen render trasformed geometry into bitmap) using same units to get glyph alpha values
                    Size rendersize = new Size();
                    rendersize.Width = advWidth + padding * 2;
                    rendersize.Height = advHeight + padding * 2;

                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.PushTransform(transform);
                        drawingContext.DrawGeometry(Brushes.Black, null, glyphGeometry);
                        drawingContext.Pop();
                    }
                    RenderTargetBitmap r = new RenderTargetBitmap((int)rendersize.Width, (int)rendersize.Height, pixelsPerDip, pixelsPerDip, PixelFormats.Pbgra32);
                    r.Render(drawingVisual);

                    BitmapFrame frame = BitmapFrame.Create(r);

                    fromBitmap(frame, translate);
                }
            }

            public BitmapSource getBitmap()
            {
                if (pixels == null)
                {
                    throw new InvalidDataException("Pixel data hasn't been prepared");
                }

                WriteableBitmap wb = new WriteableBitmap(bb_width, bb_height, 96, 96, PixelFormats.Pbgra32, null);
                byte[] buffer = new byte[bb_width * bb_height * 4];
                for (int s = 0; s < bb_height; ++s)
                {
                    int soff = s * bb_width;
                    for (int r = 0; r < bb_width; ++r)
                    {
                        buffer[(soff + r) * 4 + 3] = pixels[r + soff];
                    }
                }
                wb.WritePixels(new Int32Rect(0, 0, bb_width, bb_height), buffer, bb_width * 4, 0);
                return wb;
            }

            public void fromBitmap(BitmapSource frame, Point spacing)
            {
                // stride - number of bytes data source image occupies (and consumes) per scanline
                int stride = bb_width * ((frame.Format.BitsPerPixel + 7) / 8);

                // Copy pixels are partial image into our data structure
                byte[] buffer = new byte[stride * bb_height];
                frame.CopyPixels(new Int32Rect((int)(spacing.X + left), (int)(spacing.Y + top), bb_width, bb_height), buffer, stride, 0);

                pixels = new byte[bb_width * bb_height];
                for (int y = 0; y < bb_height; y++)
                {
                    int sstride = y * stride;
                    int dstride = y * bb_width;
                    if ((sstride & 3) != 0)
                    {
                        throw new InvalidDataException("offset is not aligned to half-word");
                    }
                    // extract alpha channel and colapse lines
                    for (int x = 0; x < bb_width; x++)
                    {
                        pixels[x + dstride] = buffer[sstride + x * 4 + 3];
                    }
                }
            }
        }

        public struct CodePointRanges
        {
            public int codePointStart;
            public int codePointEnd;
        }

        //
        // RASTER_FONT - serialization
        //
        public class SerializedRasterFont
        {
            // PF_A8 - pixel format, available modes are inside render; 8 bit grayscale
            private const int PF_A8 = 9; /* Alpha-only 8 bit per pixel */

            public byte max_width;
            public byte max_height;
            public byte baseline;
            public byte underline;

            // current render specific - 8 bit alpha only
            public byte pixel_format = PF_A8;

            // list of ranges
            public List<SerializedRasterFontRange> ranges = new List<SerializedRasterFontRange>();

            internal Byte[] SerializeHeader()
            {
                List<byte> output = new List<byte>();

                // Header layout:
                //   "font1", max_width, max_height, baseline, underline, pixel_format, range_count (16 bit, little endian)
                //
                CollectionsMarshal.SetCount(output, 10);

                var data = CollectionsMarshal.AsSpan(output);

                data[0] = (byte)'f';
                data[1] = (byte)'o';
                data[2] = (byte)'n';
                data[3] = (byte)'t';
                data[4] = (byte)'1'; // version1
                data[5] = max_width;
                data[6] = max_height;
                data[7] = baseline;
                data[8] = underline;
                data[9] = pixel_format;
                var range_count = ranges.Count;
                if (range_count <= 0 || range_count > 0xffff)
                {
                    throw new InvalidDataException("ranges.Count must be within 1 and 0xffff");
                }
                output.Add((byte)(range_count));
                output.Add((byte)(range_count >> 8));
                return output.ToArray();
            }

            internal void AddRange(GlyphTypeface glyphFace, double renderingEmSize, double dpi, int codePointStart, int codePointEnd)
            {
                if (codePointStart < 0 || codePointStart > 0x10ffff)
                {
                    throw new ArgumentOutOfRangeException("codePointStart");
                }
                if (codePointEnd < 0 || codePointEnd > 0x10ffff)
                {
                    throw new ArgumentOutOfRangeException("codePointStart");
                }
                if (codePointEnd - codePointStart < 0)
                {
                    throw new ArgumentException("codePointStart must be lower then codePointEnd");
                }

                int codePointcur = codePointStart;
                while (codePointcur <= codePointEnd)
                {
                    // prepare new chunk of data
                    SerializedRasterFontRange range = new SerializedRasterFontRange(codePointcur);
                    var cb = range.NumSerializedBytes();
                    List<SerializedRasterFontGlyphHeader> renderedGlyphs = new List<SerializedRasterFontGlyphHeader>();
                    RenderedGlyph common = null;

                    // Add ranges while chunk allows it
                    for (int c = codePointcur; c <= codePointEnd; c++)
                    {
                        RenderedGlyph rendered = null;
                        SerializedRasterFontGlyphHeader glyph = null;
                        try
                        {
                            rendered = new RenderedGlyph(glyphFace, c, dpi, renderingEmSize, renderingEmSize);
                            glyph = new SerializedRasterFontGlyphHeader(rendered);
                        }
                        catch (Exception e)
                        {
                            if (c < 65536)
                            {
                                Console.WriteLine($"Font \"{glyphFace.FamilyNames.First().Value}\" {(renderingEmSize * 0.75)}, invalid character: \\u{c:X4}, {e.Message}");
                            }
                            else
                            {
                                Console.WriteLine($"Font \"{glyphFace.FamilyNames.First().Value}\" {(renderingEmSize * 0.75)}, invalid character: \\U{c:X8}, {e.Message}");
                            }
                            if (common == null)
                            {
                                common = new RenderedGlyph(glyphFace, 0x3f, dpi, renderingEmSize, renderingEmSize);
                            }
                            rendered = common;
                            glyph = new SerializedRasterFontGlyphHeader(rendered);
                        }

                        // use rendered glyph serialized size along with padding for alignment
                        var glyphSlice = glyph.NumSerializedBytes();
                        glyphSlice += 2;

                        // adjust max_width/max_height if needed
                        if (max_width < rendered.adv_width)
                        {
                            max_width = (byte)((int)rendered.adv_width);
                        }

                        // fit range in serialization region?
                        if (cb + glyphSlice > (0xffff - 19))
                        {
                            break;
                        }
                        range.AddGlyph(glyph);
                        cb += glyphSlice;
                        renderedGlyphs.Add(glyph);
                        if (renderedGlyphs.Count >= 255)
                        {
                            break; // at most 255 glyphs offsets
                        }
                    }

                    if (range.glyphs.Count == 0)
                    {
                        throw new InvalidDataException("empty range not supported");
                    }
                    ranges.Add(range);

                    codePointcur += renderedGlyphs.Count;
                }
            }
        }

        // Serialization data for single range blocks
        public class SerializedRasterFontRange
        {
            public int codepointStart;
            public List<SerializedRasterFontGlyphHeader> glyphs;

            public SerializedRasterFontRange(int codePointStart)
            {
                codepointStart = codePointStart;
                glyphs = new List<SerializedRasterFontGlyphHeader>();
            }

            // Calculate header size: codepoint start, glyph count and 2 byte offset per glyph
            public int NumSerializedBytes()
            {
                // rounded to 4 is ignored intentionally
                return 4 + 2 * glyphs.Count;
            }

            public void AddGlyph(SerializedRasterFontGlyphHeader glyph)
            {
                if (glyphs.Count == 255)
                {
                    throw new InvalidDataException("adding too many glyphs to serialized range");
                }
                glyphs.Add(glyph);
            }

            // Serialized single block.
            // Contains header, 2 byte offsets and glyphs contents
            public List<byte> SerializeRange()
            {
                Byte[] header = new byte[NumSerializedBytes()];
                var raw = new List<byte[]>();
                var output = new List<byte>();

                foreach (SerializedRasterFontGlyphHeader glyph in this.glyphs)
                {
                    raw.Add(glyph.Serialize());
                }

                header[0] = (byte)(codepointStart >> 16);
                header[1] = (byte)(codepointStart >> 8);
                header[2] = (byte)(codepointStart);
                header[3] = (byte)(raw.Count);

                var data_offset = header.Length;
                var o = 4;
                foreach (var v in raw)
                {
                    header[o + 0] = (byte)data_offset;
                    header[o + 1] = (byte)(data_offset >> 8);
                    o += 2;
                    // should be aligned to uint
                    data_offset += (v.Length + 3) & (~3);
                }

                output.AddRange(header);

                foreach (var v in raw)
                {
                    output.AddRange(v);
                    for (int pad = 0; ((v.Length + pad) & 3) != 0; pad++)
                    {
                        output.Add(0x00);
                    }
                }

                return output;
            }
        }

        //
        // Individual glyph encoding
        //
        public class SerializedRasterFontGlyphHeader
        {
            public byte magic;
            public byte left;
            public byte bottom;
            public byte bb_width;
            public byte bb_height;
            public byte adv_width;

            public byte[] pixel_data;

            public SerializedRasterFontGlyphHeader(RenderedGlyph glyph)
            {
                if (glyph.adv_width < 0 || glyph.adv_width > 0xff)
                {
                    throw new ArgumentOutOfRangeException("glyph", "adv_width should be within 0 and 255");
                }
                if (glyph.adv_height < 0 || glyph.adv_height > 0xff)
                {
                    throw new ArgumentOutOfRangeException("glyph", "adv_height should be within 0 and 255");
                }
                if (glyph.left < 0 || glyph.left > glyph.adv_width)
                {
                    throw new ArgumentOutOfRangeException("glyph", $"left should be within 0 and {glyph.adv_width}");
                }
                if (glyph.right < 0 || glyph.right > glyph.adv_width)
                {
                    throw new ArgumentOutOfRangeException("glyph", $"right should be within 0 and {glyph.adv_width}");
                }
                if ((glyph.left + glyph.right) > glyph.adv_width)
                {
                    throw new ArgumentOutOfRangeException("glyph", $"left+glyph.right should be within 0 and {glyph.adv_width}");
                }
                if (glyph.top < 0 || glyph.top > glyph.adv_height)
                {
                    throw new ArgumentOutOfRangeException("glyph", $"top should be within 0 and {glyph.adv_height}");
                }
                if (glyph.bottom < 0 || glyph.bottom > glyph.adv_height)
                {
                    throw new ArgumentOutOfRangeException("glyph", $"bottom should be within 0 and {glyph.adv_height}");
                }
                if ((glyph.top + glyph.bottom) > glyph.adv_height)
                {
                    throw new ArgumentOutOfRangeException("glyph", $"top+glyph.bottom should be within 0 and {glyph.adv_height}");
                }

                magic = 0x80;
                left = (byte)glyph.left;
                bottom = (byte)glyph.bottom;
                bb_width = (byte)glyph.bb_width;
                bb_height = (byte)glyph.bb_height;
                adv_width = (byte)glyph.adv_width;
                pixel_data = glyph.pixels;
            }

            public int NumSerializedBytes()
            {
                if (pixel_data == null) // blank glyph
                {
                    return 8;
                }
                else // pixel_dat contains number of bytes on its own
                {
                    return 8 + pixel_data.Length;
                }
            }

            public Byte[] Serialize()
            {
                Byte[] data = new byte[NumSerializedBytes()];
                data[0] = magic;
                data[1] = left;
                data[2] = bottom;
                data[3] = bb_width;
                data[4] = bb_height;
                data[5] = adv_width;
                if (pixel_data == null)
                {
                    data[6] = 0;
                    data[7] = 0;
                }
                else
                {
                    data[6] = (byte)(pixel_data.Length);
                    data[7] = (byte)(pixel_data.Length >> 8);
                    Array.Copy(pixel_data, 0, data, 8, pixel_data.Length);
                }
                return data;
            }
        }


        // Render geometry according to requested truetype fonts
        //
        // 0x3f question mark should be present, otherwise exception is thrown
        public static void Render(System.IO.Stream stream, GlyphTypeface typeface, double renderingEmSize, double dpi, CodePointRanges[] ranges)
        {
            SerializedRasterFont font = new SerializedRasterFont();

            // font_height - represent real font geometry since some fonts might have overflow symbols (like ascender and descender
            // rides above ascent size) as maximal height defines distance between allowed lines
            var font_height = (int)(typeface.Height * renderingEmSize);

            // baseline distance from font top line to baseline level
            var baseline = (int)(typeface.Baseline * renderingEmSize);

            var underline = (int)((typeface.Baseline - typeface.UnderlinePosition) * renderingEmSize);

            if (font_height < 0 || font_height > 255)
            {
                throw new InvalidDataException($"font height ({font_height}) is out of range [0:255]");
            }
            if (baseline < 0 || baseline > 255)
            {
                throw new InvalidDataException($"font baseline ({baseline}) is out of range [0:255]");
            }
            if (underline < 0)
            {
                // rendering system is unable to handle negative underlines
                underline = 0;
            }
            if (underline > 255)
            {
                throw new InvalidDataException($"font underline ({underline}) is out of range [-255:(N/A)[");
            }

            font.max_width = 0;
            font.max_height = (byte)font_height;
            font.baseline = (byte)baseline;
            font.underline = (byte)underline;

            foreach (var range in ranges)
            {
                font.AddRange(typeface, renderingEmSize, dpi, range.codePointStart, range.codePointEnd);
            }

            // serialize into list of header and all glyphs
            List<byte[]> range_data = new List<byte[]>();
            foreach (var range in font.ranges)
            {
                range_data.Add(range.SerializeRange().ToArray());
            }

            byte[] head = font.SerializeHeader();
            stream.Write(head);

            // Write out offsets table
            var offset = head.Length + range_data.Count * 4;
            foreach (var v in range_data)
            {
                // 4 byte boundary align
                offset = (offset + 3) & (~3);
                stream.WriteByte((byte)(offset));
                stream.WriteByte((byte)(offset >> 8));
                stream.WriteByte((byte)(offset >> 16));
                stream.WriteByte((byte)(offset >> 24));
                offset += v.Length;
            }

            // Output actual data
            offset = head.Length + range_data.Count * 4;
            foreach (var v in range_data)
            {
                while ((offset & 3) != 0)
                {
                    stream.WriteByte(0);
                    offset++;
                }
                stream.Write(v);
                offset += v.Length;
            }
        }
    }
}
