/*
 * Creates pssr_checks, which holds a required LONGTEXT checks value against a pssr_id that is
 * indexed for lookup, and drops the table on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250722171100)]
public class AddPssrChecksTable : Migration
{
    public override void Up()
    {
        Create.Table("pssr_checks")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("pssr_id").AsInt32().NotNullable()
            .WithColumn("checks").AsCustom("LONGTEXT").NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsByte().WithDefaultValue(1);

        Create.Index()
            .OnTable("pssr_checks")
            .OnColumn("pssr_id");
    }

    public override void Down()
    {
        Delete.Table("pssr_checks");
    }
}
