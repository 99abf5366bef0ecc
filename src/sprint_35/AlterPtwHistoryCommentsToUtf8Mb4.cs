/*
 * Changes the comments column of ptw_history to MEDIUMTEXT in utf8mb4 with the utf8mb4_unicode_ci
 * collation, so it can hold four-byte characters such as emoji. Down returns the column to utf8
 * with utf8_unicode_ci.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260120181517)]
    public sealed class AlterPtwHistoryCommentsToUtf8Mb4 : Migration
    {
        #region Constants

        private const string TableName = "ptw_history";
        private const string ColumnComments = "comments";

        #endregion

        public override void Up()
        {
            // Safe-updates mode is switched off around the ALTER and then set to 1 afterwards,
            // whatever its value was before.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            Execute.Sql(@"
            ALTER TABLE ptw_history
            MODIFY comments MEDIUMTEXT
            CHARACTER SET utf8mb4
            COLLATE utf8mb4_unicode_ci;
        ");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");

        }

        // ---------------------------------------------------------
        // DOWN
        // ---------------------------------------------------------
        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // Converting back to three-byte utf8 cannot represent any four-byte characters stored
            // while the column was utf8mb4.
            Execute.Sql(@"
            ALTER TABLE ptw_history
            MODIFY comments MEDIUMTEXT
            CHARACTER SET utf8
            COLLATE utf8_unicode_ci;
        ");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");

        }
    }
}
