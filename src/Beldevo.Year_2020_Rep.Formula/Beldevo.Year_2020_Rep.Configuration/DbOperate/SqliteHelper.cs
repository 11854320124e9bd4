/*
 * Opens the report SQLite database in JTableContext's data folder, running the embedded Data.sql
 * script when the file is first created, and reads whole tables into DataTables that hold only
 * text. GetTable opens and disposes its own connection on each call.
 */
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Globalization;
using System.IO;

namespace Beldevo.Year_2020_Rep.Configuration.DbOperate
{
    /// <summary>
    /// 报表数据库（报表上下文目录中的 Data.db）
    /// </summary>
    public class SqliteHelper
    {
        /// <summary>
        /// 数据库文件
        /// </summary>
        public string DbFile
        {
            // The path is recomputed on every read, so a change to
            // JTableContext.Instance.DataFolder takes effect at the next Open.
            get { return Path.Combine(JTableContext.Instance.DataFolder, "Data.db"); }
        }

        /// <summary>
        /// 打开数据库，文件不存在时创建并按 Data.sql 建表
        /// </summary>
        public SqliteConnection Open()
        {
            // Existence is checked before opening because opening a SQLite connection creates a
            // missing file. Checked afterwards, the file would always exist and the schema script
            // would never run.
            bool isNew = !File.Exists(DbFile);
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DbFile }.ToString());
            connection.Open();
            if (isNew)
            {
                // The schema comes from the manifest resource named Data.sql and is executed as
                // one command text.
                using (StreamReader reader = new StreamReader(typeof(SqliteHelper).Assembly.GetManifestResourceStream("Data.sql")))
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = reader.ReadToEnd();
                    command.ExecuteNonQuery();
                }
            }
            // The caller owns the returned open connection and must dispose it.
            return connection;
        }

        /// <summary>
        /// 一张表的所有行：值为文本，空值为 DBNull
        /// </summary>
        public DataTable GetTable(string tableName)
        {
            DataTable table = new DataTable(tableName);
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = string.Format("SELECT * FROM \"{0}\"", tableName);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // A column added by name alone has type string, so every cell of the
                        // result is text.
                        table.Columns.Add(reader.GetName(i));
                    }
                    while (reader.Read())
                    {
                        DataRow row = table.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Null cells are left unset, so the row keeps DBNull there.
                            if (!reader.IsDBNull(i))
                            {
                                // 小数按 decimal 写出，不用科学计数法
                                row[i] = reader.GetFieldType(i) == typeof(double) ? reader.GetDecimal(i).ToString(CultureInfo.InvariantCulture) : reader.GetString(i);
                            }
                        }
                        table.Rows.Add(row);
                    }
                }
            }
            return table;
        }
    }
}
