/*
 * Adds per-organisation shift definitions for permits to work and lets each permit_to_work row
 * point at one shift. Up creates ptw_organisation_shifts with its organisation foreign key, then
 * adds shift_id to permit_to_work with a key to the new table. Down undoes these steps in reverse,
 * so no key is left referring to a column or table that is already gone.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_18;


[Migration(250707143030)]
public class AddPtwShiftsTablesAndColumns : Migration
{
    /// <summary>
    /// New shift rows get status 1 and the current time in created_on unless values are given;
    /// modified_on, created_by and modified_by start null.
    /// </summary>
    public override void Up()
    {
        // Create ptw_organisation_shifts table
        Create.Table("ptw_organisation_shifts")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("shift_name").AsString(100).NotNullable()
            .WithColumn("shift_end_time").AsString(50).NotNullable()
            .WithColumn("shift_start_time_hours").AsInt32().NotNullable()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("created_by").AsInt32().Nullable()
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable();

        // Add foreign key for organisation in ptw_organisation_shifts
        Create.ForeignKey("fk_ptw_organisation_shifts_org")
            .FromTable("ptw_organisation_shifts").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id");

        
            // shift_id is nullable so that existing permits stay valid without a shift and new
            // permits may be saved without one.
            Alter.Table("permit_to_work")
                .AddColumn("shift_id").AsInt32().Nullable();

            // Add foreign key for shift
            Create.ForeignKey("fk_permit_shift")
                .FromTable("permit_to_work").ForeignColumn("shift_id")
                .ToTable("ptw_organisation_shifts").PrimaryColumn("id");
        
    }

    public override void Down()
    {
        // Remove foreign keys first, then drop columns and table
        Delete.ForeignKey("fk_permit_shift").OnTable("permit_to_work");
        // The column can only be dropped once fk_permit_shift is gone, and the shifts table only
        // once no key in permit_to_work still references it.
        Delete.Column("shift_id").FromTable("permit_to_work");

        Delete.ForeignKey("fk_ptw_organisation_shifts_org").OnTable("ptw_organisation_shifts");
        Delete.Table("ptw_organisation_shifts");
        
    }
}
