/*
 * Renders the fonts named in a JSON descriptor into font files using WPF glyph lookup.
 * GenerateFontFiles deserializes a list of descriptor objects and passes each one typed Font to
 * ProcessFontTag. ProcessFontTag converts the requested size into pixels and calls
 * CreateRenderedFonts. CreateRenderedFonts writes one name_size.fnt file per font into the given
 * directory by calling GlyphRender.Render over a fixed set of code-point ranges.
 */
using System;
using System.IO;
using System.Security;
using System.Windows.Media;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon;
using Newtonsoft.Json;

namespace RenraRa.AllaBex.RwxDevice.FirmwareGeneration.fonts
{
    static class FontGenerator
    {
        static private void CreateRenderedFonts(string directory, string font_name, int font_size_pixels)
        {
            string fn = Path.Combine(directory, font_name + "_" + font_size_pixels.ToString() + ".fnt");
            // The output stream is opened in Append mode, so an earlier file of the same name is
            // deleted first; otherwise a rerun would append after its old contents.
            if(File.Exists(fn))
            {
                File.Delete(fn);
            }

            GlyphTypeface gtf;
            // Throws a bare Exception when no glyph typeface can be obtained for the given family
            // name.
            if (!new Typeface(font_name).TryGetGlyphTypeface(out gtf))
             {
                throw new Exception();
            }
            using (System.IO.FileStream strm = new System.IO.FileStream(fn, FileMode.Append))
            {
                double dpi = 96;
                double fsize = font_size_pixels; // already in pixels: at 96 dpi one pixel is one device-independent unit
                // The ranges cover printable ASCII, Latin-1 Supplement, Latin Extended-A, Greek
                // and Coptic, Cyrillic and Cyrillic Supplement, Devanagari, and part of Currency
                // Symbols.
                GlyphRender.Render(strm, gtf, fsize, dpi, new GlyphRender.CodePointRanges[] { 
                    new GlyphRender.CodePointRanges() { codePointStart = 32, codePointEnd = 126},
                    new GlyphRender.CodePointRanges() { codePointStart = 161, codePointEnd = 255},
                    new GlyphRender.CodePointRanges() { codePointStart = 256, codePointEnd = 383},
                    new GlyphRender.CodePointRanges() { codePointStart = 880, codePointEnd = 1023},
                    new GlyphRender.CodePointRanges() { codePointStart = 1024, codePointEnd = 1279},
                    new GlyphRender.CodePointRanges() { codePointStart = 1280, codePointEnd = 1327},
                    new GlyphRender.CodePointRanges() { codePointStart = 2304, codePointEnd = 2431},
                    new GlyphRender.CodePointRanges() { codePointStart = 8353, codePointEnd = 8383}
                }
                );
            }
        }
        static private void ProcessFontTag(string directory, FlashImageDescriptorObject obj)
        {
            string font_name = obj.Payload.Name;
            int? font_point_height = obj.Payload.DPI;
            int? font_pixel_height = obj.Payload.Pixels;

            // Exactly one of DPI or Pixels must be set; both or neither raises
            // InvalidDataException.
            if ((font_point_height != null) && (font_pixel_height != null))
            {
                throw new InvalidDataException();
            }
            if ((font_point_height == null) && (font_pixel_height == null))
            {
                throw new InvalidDataException();
            }
            int font_size;
            if (font_point_height != null)
            {
                // DPI is treated as a point size and converted to pixels at 96 dpi with integer
                // arithmetic. For example, 12 gives 12*96/72 = 16, while 10 gives 960/72,
                // truncated to 13.
                font_size = font_point_height.Value * 96 / (72);
            }
            else
            {
                font_size = font_pixel_height.Value;
            }
            CreateRenderedFonts(directory, font_name, font_size);
        }
        static public void GenerateFontFiles(string directory, string text)
        {
            // A null deserialization result, as for the JSON literal null, means there is nothing
            // to render.
            System.Collections.Generic.List<FlashImageDescriptorObject> data_obj = JsonConvert.DeserializeObject<System.Collections.Generic.List<FlashImageDescriptorObject>>(text);
            if(data_obj == null)
            {
                return;
            }

            foreach(FlashImageDescriptorObject obj in data_obj)
            {
                // The type match is exact and case-sensitive, and objects of any other type are
                // ignored.
                if (obj.Type == "Font")
                {
                    ProcessFontTag(directory, obj);
                }
            }
        }
    }
}
