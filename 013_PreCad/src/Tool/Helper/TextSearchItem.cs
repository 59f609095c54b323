/*
 * Pairs a search hit with its display text, and ToString returns that text so a bound list shows
 * it.
 */
namespace PreCad.Tool.Helper
{
    public class TextSearchItem
    {
        public HitShape HitShape;
        public string Text;
        public TextSearchItem(HitShape hitShape, string text)
        {
            this.HitShape = hitShape;
            this.Text = text;
        }
        public override string ToString()
        {
            return Text;
        }
    }
}
