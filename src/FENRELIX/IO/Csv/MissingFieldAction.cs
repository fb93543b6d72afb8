/*
 * Sets how CsvReader treats a field a short record lacks: error or null.
 */
namespace FENRELIX.IO.Csv
{
    public enum MissingFieldAction
    {
        ParseError,
        ReplaceByNull,
    }
}
