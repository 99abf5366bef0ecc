/*
 * Creates pssr_categories, where each organisation keeps categories whose settings live in a
 * required LONGTEXT configuration column, with an optional name and a short code of at most 20
 * characters.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250722171500)]
public class AddPssrCategoriesTable : Migration
{
    public override void Up()
    {
        Create.Table("pssr_categories")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("category_name").AsString(100).Nullable()
            .WithColumn("organisation_id").AsInt32().NotNullable()
            .WithColumn("configuration").AsCustom("LONGTEXT").NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_by").AsInt32().NotNullable()
            .WithColumn("status").AsByte().WithDefaultValue(1)
            .WithColumn("short_code").AsString(20).Nullable();

        // The index on organisation_id speeds lookups of one organisation's categories; no name is
        // given, so FluentMigrator generates one, and dropping the table in Down removes it.
        Create.Index()
            .OnTable("pssr_categories")
            .OnColumn("organisation_id");
    }

    public override void Down()
    {
        Delete.Table("pssr_categories");
    }
}
