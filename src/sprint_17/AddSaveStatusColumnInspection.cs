/*
 * Gives inspections a Draft or Published save status.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250704114200)]
    public class AddSaveStatusColumnInspection : Migration
    {
        public override void Up()
        {
            // NOT NULL with a Published default marks every existing inspection, and any insert
            // that omits the column, as Published.
            Alter.Table("inspections")
                .AddColumn("save_status").AsCustom("ENUM('Draft', 'Published')").NotNullable()
                .WithDefaultValue("Published");
        }

        public override void Down()
        {
            Delete.Column("save_status").FromTable("inspections");
        }
    }
}
