/*
 * Plain settable pairing of a type with a glyph string.
 */
using System;

namespace Cybevel.Core.Presentation
{
    public class TypeGlyphPair
    {
        public Type Type { get; set; }
        public string Glyph { get; set; }
    }
}
