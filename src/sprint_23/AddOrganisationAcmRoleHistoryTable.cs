/*
 * Creates organisation_acm_role_history, a table of required text comments tied to an entity id
 * whose type can only be 'Role', with audit columns, and drops it on rollback.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23
{
    [Migration(250918105100)]
    public class AddOrganisationAcmRoleHistoryTable : Migration
    {
        /// <summary>
        /// No indexes or foreign keys are created here, so entity_id and the user ids are not
        /// checked against other tables. Unlike asset_history, modified_on has no automatic update.
        /// </summary>
        public override void Up()
        {
            // Create comments table using FluentMigrator syntax
            Create.Table("organisation_acm_role_history")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("entity_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("entity_type").AsCustom("ENUM('Role')").NotNullable()
                .WithColumn("comment").AsCustom("TEXT").NotNullable()
                
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1); // Active status
        }

        /// <summary>
        /// Dropping the table alone fully reverses Up, because Up creates nothing else.
        /// </summary>
        public override void Down()
        {
            Delete.Table("organisation_acm_role_history");
        }
    }
}
