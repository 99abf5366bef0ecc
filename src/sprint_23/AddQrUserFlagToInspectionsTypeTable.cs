/*
 * Adds a required is_for_qr_user flag to inspection_types and drops it on rollback. The default of
 * 0 fills every existing row, so NOT NULL holds.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23
{
    [Migration(250922203100)]
    public class AddQrUserFlagToInspectionsTypeTable : Migration
    {
        public override void Up()
        {
            Alter.Table("inspection_types").AddColumn("is_for_qr_user").AsCustom("TINYINT").NotNullable().WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("is_for_qr_user").FromTable("inspection_types");
        }
    }
}
