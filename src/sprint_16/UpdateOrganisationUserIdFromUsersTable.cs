/*
 * Fills each active organisation's empty user_id with the id of the active user whose email
 * matches; Down clears user_id again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250626153010)]
    public class UpdateOrganisationUserIdFromUsersTable : Migration
    {
        public override void Up()
        {   
            // MySQL safe-update mode would block an UPDATE whose WHERE clause does not use a key
            // column.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            Execute.Sql(@"
                UPDATE organisations o
                JOIN users u ON o.email = u.email
                SET o.user_id = u.id
                WHERE o.user_id IS NULL
                  AND o.status = 1
                  AND u.status = 1
                  AND u.email IS NOT NULL;
            ");
        }

        public override void Down()
        {   
            // Down sets every non-null user_id back to NULL, including values Up did not write.
            Execute.Sql(@"
                UPDATE organisations
                SET user_id = NULL
                WHERE user_id IS NOT NULL;
            ");
        }
    }
}
