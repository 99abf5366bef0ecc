/*
 * Creates the ptw_inspections table, which joins permit_to_work rows to inspections rows, with
 * audit columns and a status byte defaulting to 1. Up creates the table, then two named foreign
 * keys. Down drops those keys by name before dropping the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19;

[Migration(250731160700)]
public class CreatePtwInspectionsTable : Migration
{
    public override void Up()
    {
        // inspection_id and modified_by are signed INT, while ptw_id and created_by are INT
        // UNSIGNED.
        Create.Table("ptw_inspections")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("ptw_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("inspection_id").AsInt32().NotNullable()
            .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

        // Add foreign key constraints
        Create.ForeignKey("fk_ptw_inspections_ptw_id")
            .FromTable("ptw_inspections").ForeignColumn("ptw_id")
            .ToTable("permit_to_work").PrimaryColumn("id");

        // Both keys are named so Down can remove them by the same names.
        Create.ForeignKey("fk_ptw_inspections_inspection_id")
            .FromTable("ptw_inspections").ForeignColumn("inspection_id")
            .ToTable("inspections").PrimaryColumn("id");
    }

    public override void Down()
    {
        // Foreign keys are removed before the table that owns them.
        Delete.ForeignKey("fk_ptw_inspections_ptw_id").OnTable("ptw_inspections");
        Delete.ForeignKey("fk_ptw_inspections_inspection_id").OnTable("ptw_inspections");
        Delete.Table("ptw_inspections");
    }
}
