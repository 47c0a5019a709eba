// Part of the SQL Server stand-in: rewrites what SQLite lacks in the library's T-SQL, and only that.
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSqlToSqlite
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private const string Columns =
            "(SELECT m.name AS TABLE_NAME, c.name AS COLUMN_NAME, " +
            "lower(CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END) AS DATA_TYPE, " +
            "CASE WHEN instr(c.type, '(') > 0 THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH " +
            "FROM [$1].sqlite_master m JOIN pragma_table_info(m.name, '$1') c WHERE m.type = 'table')";

        private const string TableConstraints =
            "(SELECT m.name AS TABLE_NAME, 'PRIMARY KEY' AS CONSTRAINT_TYPE FROM [$1].sqlite_master m " +
            "WHERE m.type = 'table' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name, '$1') WHERE pk > 0))";

        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\(max\)", "(-1)", Options);
            sql = Regex.Replace(sql, @"\]\s*\.\.\s*\[", "].[");
            sql = Regex.Replace(sql, @"\.\[dbo\]\.", ".", Options);
            sql = Regex.Replace(sql, @"GETDATE\(\)", "datetime('now', 'localtime')", Options);
            sql = Regex.Replace(sql, @"@@VERSION", "('SQLite ' || sqlite_version())", Options);
            sql = Regex.Replace(sql, @"\bsys\.databases\b", "(SELECT name FROM pragma_database_list)", Options);
            sql = Regex.Replace(sql, @"\[([^\]]+)\]\.INFORMATION_SCHEMA\.TABLES\b",
                "(SELECT name AS TABLE_NAME FROM [$1].sqlite_master WHERE type = 'table')", Options);
            sql = Regex.Replace(sql, @"\[([^\]]+)\]\.INFORMATION_SCHEMA\.COLUMNS\b", Columns, Options);
            sql = Regex.Replace(sql, @"\[([^\]]+)\]\.INFORMATION_SCHEMA\.TABLE_CONSTRAINTS\b", TableConstraints, Options);
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", Options);
            sql = Regex.Replace(sql, @"\s*OUTPUT\s+INSERTED\.(\[\w+\])\s*(VALUES\s*\(.*\))", " $2 RETURNING $1", Options);
            // TOP n becomes LIMIT only when SELECT TOP opens the whole statement; a TOP inside a
            // subquery is left as it is, which SQL Server would accept.
            sql = Regex.Replace(sql, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*?)[\s;]*$", "$1$3 LIMIT $2", Options);

            if (Regex.IsMatch(sql, @"^\s*CREATE\s+TABLE\b", Options))
            {
                sql = Regex.Replace(sql, @"ON\s+\[PRIMARY\]", string.Empty, Options);
                sql = Regex.Replace(sql, @"\bWITH\s*\([^)]*\)", string.Empty, Options);
                sql = Regex.Replace(sql, @"\bCLUSTERED\b", string.Empty, Options);
                sql = Regex.Replace(sql, @"\[int\]\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", Options);
                sql = Regex.Replace(sql, @"(\[\w+\]\s+)\[(\w+)\]", "$1$2");
                sql = Regex.Replace(sql, @"(?<![,(\s])\s+CONSTRAINT\b", ", CONSTRAINT", Options);
            }

            // ALTER COLUMN becomes add, copy, drop and rename, so the column ends up last in the
            // table, unlike SQL Server, which changes it in place.
            var alterColumn = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+(\S+)\s+ALTER\s+COLUMN\s+\[(\w+)\]\s+(.+?)[\s;]*$", Options);
            if (alterColumn.Success)
            {
                var table = alterColumn.Groups[1].Value;
                var column = alterColumn.Groups[2].Value;
                sql = $"ALTER TABLE {table} ADD COLUMN [{column}_new] {alterColumn.Groups[3].Value};" +
                      $"UPDATE {table} SET [{column}_new] = [{column}];" +
                      $"ALTER TABLE {table} DROP COLUMN [{column}];" +
                      $"ALTER TABLE {table} RENAME COLUMN [{column}_new] TO [{column}];";
            }

            return sql;
        }
    }
}
