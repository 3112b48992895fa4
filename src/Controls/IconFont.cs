namespace dentatsukun.Controls
{
    /// <summary>
    /// Glyphs of the Font Awesome 5 Free Solid font.
    /// </summary>
    public static class IconFont
    {
        public const string ArrowAltCircleLeft = "\uf359";
        public const string Bell = "\uf0f3";
    }
}
