namespace Symenex.IncompleteItems
{
    /// <summary>
    /// Holds the limit on how many paragraphs may separate a marker from its starting pattern.
    /// </summary>
    class Common
    {
        // Used in checking if the Marker and StartingPattern are located together on the same paragraph
        // or they're between 10 paragraphs
        public static int MaxParagraphDistanceBetweenStartingAndEndingPattern = 10;
    }
}
