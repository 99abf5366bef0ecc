/*
 * Makes user_module_type_mapping.acm_role_id required. Up drops FK_umtm_roles, changes the column
 * to INT(11) NOT NULL and adds the key back. Up expects that no row still has a NULL acm_role_id.
 * Down repeats the same drop and re-add around a MODIFY that allows NULL again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_33
{
    [Migration(251217161518)]
    public class UpdateAcmRoleForeignKeyInUserModuleTypeMapping : Migration
    {
        private const string TableName = "user_module_type_mapping";
        private const string ForeignKeyName = "FK_umtm_roles";

        public override void Up()
        {
            // Safe-update mode is switched off for the session before the changes and switched
            // back on at the end of Up. Down does not change it.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql(@"
            ALTER TABLE user_module_type_mapping
            DROP FOREIGN KEY FK_umtm_roles;
        ");

            // MODIFY restates the whole column definition, so both the type and the NOT NULL rule
            // are set in this one statement.
            Execute.Sql(@"
            ALTER TABLE user_module_type_mapping
            MODIFY acm_role_id INT(11) NOT NULL;
        ");

            Execute.Sql(@"
            ALTER TABLE user_module_type_mapping
            ADD CONSTRAINT FK_umtm_roles
            FOREIGN KEY (acm_role_id)
            REFERENCES acm_roles(id);
        ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE user_module_type_mapping
            DROP FOREIGN KEY FK_umtm_roles;
        ");

            Execute.Sql(@"
            ALTER TABLE user_module_type_mapping
            MODIFY acm_role_id INT(11) NULL;
        ");

            Execute.Sql(@"
            ALTER TABLE user_module_type_mapping
            ADD CONSTRAINT FK_umtm_roles
            FOREIGN KEY (acm_role_id)
            REFERENCES acm_roles(id);
        ");
        }

    }
}
