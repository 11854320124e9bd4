/*
 * Static arrays of table names for each report group; two of the groups hold no names.
 */
namespace Beldevo.Year_2020_Rep.Model.Commen
{
    /// <summary>
    /// 各组报表的表名
    /// </summary>
    public static class CommenTableName
    {
        public static string[] J1 = { "j1" };

        public static string[] J2 = { "j2" };

        public static string[] j3j4j5 = { };

        public static string[] jb = { };
    }
}
