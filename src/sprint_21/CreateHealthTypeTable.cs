/*
 * Creates the health_type table. Each row is a named health type owned by an organisation, with a
 * LONGTEXT configuration, audit columns, an optional short_code and a status defaulting to 1. A
 * foreign key points to organisations.id, and indexes cover organisation_id and health_type_name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250819121515)]
    public class CreateHealthTypeTable : Migration
    {
        public override void Up()
        {
            // modified_by is NOT NULL with no default, unlike in health_type_sites, so every
            // insert must supply created_by, modified_by and configuration.
            Create.Table("health_type")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("health_type_name").AsString(200).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("configuration").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("short_code").AsString(20).Nullable();

            Create.ForeignKey("fk_healthtype_org")
                .FromTable("health_type").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.Index("idx_healthtype_org").OnTable("health_type").OnColumn("organisation_id");
            // This is a plain index, not a unique one, so two health types may share a name, even
            // within one organisation.
            Create.Index("idx_healthtype_name").OnTable("health_type").OnColumn("health_type_name");
        }

        /// <summary>
        /// Removes the foreign key and then the indexes before the table. Dropping the table discards
        /// every stored health type, so a rollback cannot be undone by running Up again.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey("fk_healthtype_org").OnTable("health_type");
            Delete.Index("idx_healthtype_org").OnTable("health_type");
            Delete.Index("idx_healthtype_name").OnTable("health_type");
            Delete.Table("health_type");
        }
    }
}
