namespace JalroTo.MG.Hud.Elements
{
    /// <summary>
    /// Horizontal control content align style
    /// </summary>
    public enum TextHorizAlign
    {
        Left,
        Center,
        Right
    }
}
