/*
 * Adds a can_delete privilege flag to admin_role_privileges after can_update; existing rows get 0,
 * so no role gains delete rights.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
    [Migration(260522100000, TransactionBehavior.Default)]
    public class AddCanDeleteToAdminRolePrivileges : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `admin_role_privileges`
            ADD COLUMN `can_delete` TINYINT(1) NOT NULL DEFAULT 0
                AFTER `can_update`;
        ");
        }

        /// <summary>
        /// Dropping the column discards every stored can_delete value.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `admin_role_privileges`
            DROP COLUMN `can_delete`;
        ");
        }
    }
}
