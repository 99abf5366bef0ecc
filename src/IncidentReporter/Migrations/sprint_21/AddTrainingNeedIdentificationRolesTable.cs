/*
 * Creates a link table that ties a training need identification record to ACM roles within an
 * organisation. Each reference is enforced by a foreign key to its parent table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.sprint_21
{
    // We only need the timestamp portion here to run this migration in sequence 
    [Migration(250819125010)]
    public class AddTrainingNeedIdentificationRolesTable : Migration
    {
        public override void Up()
        {
            // acm_role_id is a signed INT, unlike the other id columns. MySQL requires a foreign
            // key column's type to match the referenced column, so this type must agree with
            // acm_roles.id. New rows default to status 1.
            Create.Table("training_need_identification_roles")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("training_need_identification_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("acm_role_id").AsCustom("INT").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // The foreign keys are added after the table is created, and their parent tables must
            // already exist. From then on, inserting an id that is absent from the parent table is
            // rejected.
            Create.ForeignKey("FK_tni_roles_tni")
                .FromTable("training_need_identification_roles").ForeignColumn("training_need_identification_id")
                .ToTable("training_need_identification").PrimaryColumn("id");

            Create.ForeignKey("FK_tni_roles_org")
                .FromTable("training_need_identification_roles").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey("FK_tni_roles_acm_role")
                .FromTable("training_need_identification_roles").ForeignColumn("acm_role_id")
                .ToTable("acm_roles").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Dropping the table removes its three foreign keys with it, so they need not be
            // deleted first.
            Delete.Table("training_need_identification_roles");
        }
    }
}
