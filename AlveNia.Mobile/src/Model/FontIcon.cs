/*
 * Named glyph strings for icon labels. Each constant is one character of the icon font and only
 * shows the intended icon when the label also uses that font family. Changing a value means
 * matching a glyph in that font.
 */
namespace AlveNia.Mobile.Model
{
    /// <summary>
    /// Glyphs of the Material Symbols font (alias "MaterialIcons-Outlined-Regular").
    /// </summary>
    public static class FontIcon
    {
        public const string AcceptChanges = "\ue876";
        public const string Account = "\ue853";
        public const string Cell_Tower = "\uebba";
        public const string NewProject = "\ue145";
        public const string NoSignal = "\ue1da";
        public const string RemoveIcon = "\ue872";
        public const string Router = "\ue328";
        public const string SaveSchedule = "\ue161";
        public const string SignalFull = "\ue1d8";
        public const string SignalHalf = "\uf0b3";
        public const string SignalWeak = "\uf0b0";
        public const string StateClosed = "\ue897";
        public const string StateNotConnected = "\ue628";
        public const string StateOpen = "\ue898";
        public const string StateWarning = "\ue002";
    }
}
