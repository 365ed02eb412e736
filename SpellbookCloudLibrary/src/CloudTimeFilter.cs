/*
 * Time window choices passed with a paged scoreboard request.
 */
namespace Spellbook.Cloud.Library
{
    public enum CloudTimeFilter
    {
        All,
        Day,
        Week,
        Month,
        Year,
    }
}
