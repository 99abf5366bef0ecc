/*
 * Adds a non-null integer extensions_requested column to incidents with default 0, so existing
 * rows get 0; Down drops the column and its values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251021105415)]
    public class AddExtensionsRequestedColumnInIncidents : Migration
    {
        public override void Up()
        {
            Alter.Table("incidents")
                .AddColumn("extensions_requested").AsInt32().NotNullable().WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("extensions_requested").FromTable("incidents");
        }
    }
}
