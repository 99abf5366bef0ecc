/*
 * Adds storage for work-permit extensions and their approvers, and lengthens incident
 * descriptions. Up first widens incident_description, then creates work_permit_extensions and
 * work_permit_extension_approvers. Foreign keys link the approvers to both an extension and a work
 * permit, and each extension to a work permit. Down removes the tables in reverse dependency
 * order, then shrinks the description column back.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// This version is lower than 250911122000, so this migration runs before the one that adds the
    /// work-permit attachment entity types.
    /// </summary>
    [Migration(250910162500)]
    public class AddWorkPermitExtensionTables : Migration
    {
        public override void Up()
        {
            // Raises the limit from 255 to 2000 characters. NOT NULL is repeated because MODIFY
            // COLUMN replaces the full column definition.
            Execute.Sql(@"
                ALTER TABLE incident_management_incidents 
                MODIFY COLUMN incident_description VARCHAR(2000) NOT NULL;
            ");
            // work_permit_extensions table
            Create.Table("work_permit_extensions")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("work_permit_id").AsInt32().NotNullable()
                .WithColumn("extension_checks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("extension_status").AsInt32().Nullable()
                .WithColumn("duration_in_hours").AsInt32().Nullable()
                .WithColumn("handover_user_id").AsInt32().Nullable()
                .WithColumn("job_performer_name").AsString(255).Nullable()
                .WithColumn("start_date").AsDateTime().Nullable()
                .WithColumn("end_date").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime()
                .WithColumn("modified_on").AsDateTime()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Foreign Key for work_permit_extensions to work_permits
            Create.ForeignKey("fk_work_permit_extensions_work_permit")
                .FromTable("work_permit_extensions")
                .ForeignColumn("work_permit_id")
                .ToTable("work_permits")
                .PrimaryColumn("id");

            // work_permit_extension_approvers table
            Create.Table("work_permit_extension_approvers")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("extension_id").AsInt32().NotNullable()
                .WithColumn("work_permit_id").AsInt32().NotNullable()
                .WithColumn("acm_role_id").AsInt32().Nullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("is_approved").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("sequence").AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn("level_of_approver").AsCustom("ENUM('LevelOne','LevelTwo')")
                    .NotNullable().WithDefaultValue("LevelOne")
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Foreign Keys for extension_approvers
            Create.ForeignKey("fk_extension_approvers_extension")
                .FromTable("work_permit_extension_approvers")
                .ForeignColumn("extension_id")
                .ToTable("work_permit_extensions")
                .PrimaryColumn("id");

            // Approvers also reference the permit directly, so the permit-level link is enforced
            // separately from the extension link.
            Create.ForeignKey("fk_extension_approvers_work_permit")
                .FromTable("work_permit_extension_approvers")
                .ForeignColumn("work_permit_id")
                .ToTable("work_permits")
                .PrimaryColumn("id");
        }

        public override void Down()
        {
            // Approvers are dropped first because their foreign key references
            // work_permit_extensions, and that table cannot be dropped while the key still exists.
            Delete.Table("work_permit_extension_approvers");
            Delete.Table("work_permit_extensions");
            // Restores the 255-character limit that was in place before Up.
            Execute.Sql(@"
                ALTER TABLE incident_management_incidents 
                MODIFY COLUMN incident_description VARCHAR(255) NOT NULL;
            ");
        }
    }
}
