/*
 * Creates the health_type_of_illness lookup table, whose rows may belong to an organisation, and
 * links it to organisations by foreign key; Down drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250904161512)]
    public class AddHealthTypeOfIllness : Migration
    {
        public override void Up()
        {
            // created_by and modified_by have no default, so every insert must supply them; status
            // defaults to 1.
            Create.Table("health_type_of_illness")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("name").AsString(200).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // organisation_id is nullable, so rows with no organisation pass this constraint.
            Create.ForeignKey("fk_illness_type_org")
                .FromTable("health_type_of_illness").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Dropping the table also removes fk_illness_type_org.
            Delete.Table("health_type_of_illness");
        }
    }
}
