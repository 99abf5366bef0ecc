/*
 * Gives permit_to_work an optional department, enforced by a foreign key to departments.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(20250705152506)]
    public class AddDepartmentIdToPTWTable : Migration
    {
        public override void Up()
        {
            // The column is nullable so existing permits stay valid. MySQL needs INT UNSIGNED to
            // match the type and sign of departments.id for the key to be created.
            Alter.Table("permit_to_work")
                .AddColumn("department_id").AsCustom("INT UNSIGNED").Nullable();

            Create.ForeignKey("fk_permit_to_work_department_id")
                  .FromTable("permit_to_work").ForeignColumn("department_id")
                  .ToTable("departments").PrimaryColumn("id");
        }

        public override void Down()
        {
            // This reverses Up: the key is dropped before the column it constrains.
            Delete.ForeignKey("fk_permit_to_work_department_id").OnTable("permit_to_work");

            Delete.Column("department_id").FromTable("permit_to_work");
        }
    }
}
