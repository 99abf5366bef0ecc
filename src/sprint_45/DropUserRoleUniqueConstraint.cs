/*
 * Removes the unique key on (user_id, role_id) from admin_user_roles, so a user can hold the same
 * role in several rows; Down restores it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45
{
    [Migration(260601143000, TransactionBehavior.Default)]
    public class DropUserRoleUniqueConstraint : Migration
    {
        public override void Up()
        {
            // The user_id and role_id foreign keys still have their own single-column indexes, so
            // MySQL allows this key to be dropped.
            if (Schema.Table("admin_user_roles").Exists())
            {
                Delete.Index("uk_admin_user_roles_user_role")
                      .OnTable("admin_user_roles");
            }
        }

        public override void Down()
        {
            if (Schema.Table("admin_user_roles").Exists())
            {
                // Recreating the key fails if duplicate user-role pairs were added while it was
                // absent.
                Create.Index("uk_admin_user_roles_user_role")
                      .OnTable("admin_user_roles")
                      .OnColumn("user_id").Ascending()
                      .OnColumn("role_id").Ascending()
                      .WithOptions()
                      .Unique();
            }
        }
    }
}
