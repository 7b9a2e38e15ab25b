namespace shared.PFST
{
    /// <summary>
    /// How a column's selected filter values are matched against a row (see PFSTSettings.Apply).
    /// </summary>
    public enum FilterTypes
    {
        /// <summary>The value contains the selected text, case-insensitive (the default); on a
        /// value that is not text, it equals the selected value.</summary>
        Text = 0,
        String,
        /// <summary>The value equals the selected number.</summary>
        Number,
        Long,
        /// <summary>The value equals the selected flag.</summary>
        Bool,
        /// <summary>The value lies between the first selected value and the second, if given.</summary>
        Range,
        /// <summary>The value, or the linked column, equals one of the selected values; the table
        /// offers the distinct values as FilterValues.</summary>
        Select,
        Selection,
        CurrentSelection,
        Reference,
        Entity,
        Link
    }
}
