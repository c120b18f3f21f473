/*
 * Describes a font by name and logical size, and loads the matching SpriteFont from content. The
 * logical size is turned into a real size for the screen density through the default size table.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Platform
{
    public class FontInfo
    {
        private readonly string fontName;
        private readonly int size;

        public FontInfo(string fontName, int size)
        {
            this.fontName = fontName;
            this.size = size;
        }

        public int Size
        {
            get { return size; }
        }

        public string FontName
        {
            get { return fontName; }
        }

        public SpriteFont GetSpriteFont(ContentManager content, ScreenDensity density)
        {
            // Maps the logical size to a pixel size for the density, so each density loads its own
            // prebuilt font asset.
            var fontSize = FontsSizeTable.Default.GetRealSize(size, density);
            // The asset name is the font name followed by the real size. For example, name "Sans"
            // with real size 24 gives "Fonts/Sans24".
            var assetName = "Fonts/" + this.fontName + fontSize.ToString();
            var spriteFont = content.Load<SpriteFont>(assetName);
            // With a default character set, SpriteFont draws '_' for characters the font lacks
            // instead of throwing.
            spriteFont.DefaultCharacter = '_';
            return spriteFont;
        }
    }
}
