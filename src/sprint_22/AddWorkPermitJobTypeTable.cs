/*
 * Creates work_permit_job_types, whose rows link a work permit id to a category id through a
 * foreign key to work_permits. It also relaxes work_permits.category_id to nullable. Down drops
 * the table and restores NOT NULL on category_id.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250916134589, TransactionBehavior.Default)]
    public class AddWorkPermitJobTypeTable : Migration
    {
        public override void Up()
        {
            // created_on and modified_on take the current time only when a row is inserted. status
            // defaults to 1. The two audit user columns are unsigned and optional.
            Create.Table("work_permit_job_types")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("work_permit_id").AsInt32().NotNullable()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);
            // The key is created on work_permit_job_types.work_permit_id pointing to
            // work_permits.id. The first argument is only the key's name.
            Create.ForeignKey("work_permit_job_types")
                .FromTable("work_permit_job_types").ForeignColumn("work_permit_id")
                .ToTable("work_permits").PrimaryColumn("id");
            // Altering category_id restates the column type, so AsInt32 has to match the existing
            // definition while only the nullability changes.
            Alter.Column("category_id").OnTable("work_permits")
                 .AsInt32()
                 .Nullable();
        }

        public override void Down()
        {
            // Dropping the table also removes its foreign key, so no separate key deletion is
            // needed before it.
            Delete.Table("work_permit_job_types");
            // NOT NULL can only be restored if, by this point, no work_permits row holds a NULL
            // category_id.
            Alter.Column("category_id").OnTable("work_permits")
                 .AsInt32()
                 .NotNullable();
        }
    }

}
