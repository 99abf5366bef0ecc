/*
 * Adds a nullable last_login_ip column to user_history on Up and removes it on Down. Each
 * direction checks for the column first, so Up issues no SQL when the column already exists, and
 * Down issues none when it is already gone.
 */
namespace IncidentReporter.Migrations.Migrations.sprint_62
{
    using global::FluentMigrator;

    [Migration(261104120000, TransactionBehavior.Default)]
    public class AddLastLoginIpToUserHistoryTable : Migration
    {
        private const string TableName = "user_history";
        private const string LastLoginIpColumn = "last_login_ip";

        public override void Up()
        {
            if (!Schema.Table(TableName).Column(LastLoginIpColumn).Exists())
            {
                // NULL lets every existing row take the new column without a default value.
                Execute.Sql(@"
                ALTER TABLE user_history
                    ADD last_login_ip VARCHAR(45) NULL;");
            }
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Column(LastLoginIpColumn).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE user_history
                    DROP COLUMN last_login_ip;");
            }
        }
    }
}
