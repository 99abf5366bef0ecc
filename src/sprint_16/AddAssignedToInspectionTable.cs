/*
 * Creates inspection_assignees, a link table in which each row ties one inspection to one assigned
 * user and carries audit columns and a status, plus foreign keys to inspections and users. Down
 * drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250618141718)]
public class AddAssignedToInspectionTable : Migration
{
    public override void Up()
    {
        Create.Table("inspection_assignees")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("inspection_id").AsInt32().NotNullable()
            .WithColumn("assigned_to").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
            .WithColumn("created_by").AsInt32().Nullable()
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsByte().WithDefaultValue(1);

        // The keys come after Create.Table because both reference this table's columns. Neither is
        // given a name, so FluentMigrator generates one.
        Create.ForeignKey().FromTable("inspection_assignees").ForeignColumn("assigned_to")
            .ToTable("users").PrimaryColumn("id");

        Create.ForeignKey().FromTable("inspection_assignees").ForeignColumn("inspection_id")
            .ToTable("inspections").PrimaryColumn("id");
    }

    public override void Down()
    {
        // Dropping the table also removes both foreign keys, so they need no separate delete.
        Delete.Table("inspection_assignees");
    }
}
