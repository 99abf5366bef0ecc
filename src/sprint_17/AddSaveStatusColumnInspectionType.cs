/*
 * Gives inspection_types the same Draft or Published save status as inspections.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250704115200)]
    public class AddSaveStatusColumnInspectionType : Migration
    {
        public override void Up()
        {
            // Existing types, and inserts without a value, become Published because the column is
            // NOT NULL with that default.
            Alter.Table("inspection_types")
                .AddColumn("save_status").AsCustom("ENUM('Draft', 'Published')").NotNullable()
                .WithDefaultValue("Published");
        }

        public override void Down()
        {
            Delete.Column("save_status").FromTable("inspection_types");
        }
    }
}
