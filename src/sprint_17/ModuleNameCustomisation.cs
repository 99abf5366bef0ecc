/*
 * Creates modules_name_customisations, which stores a custom name of up to 50 characters per
 * organisation and module, with an index and a foreign key on organisation_id. Down removes them
 * in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    /// <summary>
    /// This migration is used to create table and indexes for organisation level module name customisation
    /// </summary>
    [Migration(2507221222456)]
    public class ModuleNameCustomisation : Migration
    {
        public override void Up()
        {
            // MySQL sets modified_on on insert and refreshes it on every row update through ON
            // UPDATE CURRENT_TIMESTAMP, while created_on is only defaulted on insert.
            Create.Table("modules_name_customisations")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("acm_module_id").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("custom_name").AsString(50).NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime).NotNullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable();

            // Creating this named index before the foreign key lets MySQL use it for the key
            // instead of adding its own. organisation_id must match the type and signedness of
            // organisations.id.
            Create.Index("fk-modules_customisation_org_id_idx")
                .OnTable("modules_name_customisations")
                .OnColumn("organisation_id");

            Create.ForeignKey("fk-modules_customisation_org_id")
                .FromTable("modules_name_customisations").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign key is dropped first because MySQL will not drop an index that a key
            // still needs.
            Delete.ForeignKey("fk-modules_customisation_org_id").OnTable("modules_name_customisations");
            Delete.Index("fk-modules_customisation_org_id_idx").OnTable("modules_name_customisations");
            Delete.Table("modules_name_customisations");
        }
    }
}
