namespace JalroTo.MG.Hud.Elements
{
    /// <summary>
    /// Vertical control content align style
    /// </summary>
    public enum TextVertAlign
    {
        Top,
        Center,
        Bottom
    }
}
