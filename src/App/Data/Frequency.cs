namespace Zallarex.iPhoneBE.SQL
{
    /// <summary>
    /// How often a calendar event repeats.
    /// </summary>
    internal enum Frequency
    {
        OneTime,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
