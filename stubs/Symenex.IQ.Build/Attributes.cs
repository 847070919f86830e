// Stand-in for the maker's Symenex.SDS.Attributes (character attributes) and Symenex.Load (the
// attribute that marks the maker's own code), which no registry serves.
using System;

namespace Symenex.SDS.Attributes
{
    public enum eFontUnderlineStyle
    {
        None,
        Single
    }

    public enum eFontStyle
    {
        Regular,
        Bold,
        Italic,
        BoldItalic
    }

    /// <summary>
    /// The stand-in reads no character effects, so every character has none.
    /// </summary>
    public enum eFontEffect
    {
        None
    }
}

namespace Symenex.Load
{
    [AttributeUsage(AttributeTargets.All)]
    public class CreatedBySymenexAttribute : Attribute
    {
        public string Comment { get; set; }
    }
}
