/*
 * Drawable with only base behaviour; its ClassName stays empty.
 */
using ScenseBase;

namespace CYNENORTextLine
{
    public class TextLine : DrawObject
    {
        public TextLine(Scene sc, string name)
            : base(sc, name)
        {
        }
    }
}
