/*
 * Creates the entity_comments table, which stores comment text for an entity identified by module,
 * entity id and entity type within an organisation, and adds four secondary indexes.
 * organisation_id has a foreign key to organisations.id, so every comment must point to an
 * existing organisation. created_on defaults to the current time and status to 1, so inserts may
 * leave out both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    [Migration(260401100000)]
    public class CreateEntityCommentsTable : Migration
    {
        private const string TableName = "entity_comments";
        private const string ModuleEntityIndex = "idx_entity_comments_module_entity";
        private const string OrganisationIndex = "idx_entity_comments_organisation";
        private const string CreatedOnIndex = "idx_entity_comments_created_on";
        private const string CreatedByIndex = "idx_entity_comments_created_by";
        private const int EntityTypeLength = 100;

        public override void Up()
        {
            Create.Table(TableName)
                .WithColumn("id").AsInt32().PrimaryKey().Identity().Indexed("PK_entity_comments")
                .WithColumn("module_id").AsInt32().Nullable()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("entity_type").AsString(EntityTypeLength).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                    .ForeignKey("fk_entity_comments_org_id", "organisations", "id")
                .WithColumn("comments").AsCustom("LONGTEXT").Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Column order matters here: the index serves lookups by module_id alone, by module_id
            // and entity_id, or by all three, but not by entity_id alone.
            Create.Index(ModuleEntityIndex).OnTable(TableName)
                .OnColumn("module_id").Ascending()
                .OnColumn("entity_id").Ascending()
                .OnColumn("entity_type").Ascending();

            Create.Index(OrganisationIndex).OnTable(TableName)
                .OnColumn("organisation_id").Ascending();

            Create.Index(CreatedOnIndex).OnTable(TableName)
                .OnColumn("created_on").Descending();

            Create.Index(CreatedByIndex).OnTable(TableName)
                .OnColumn("created_by").Ascending();
        }

        public override void Down()
        {
            // Dropping the table also removes its indexes and its foreign key, so Down does not
            // delete them one by one.
            Delete.Table(TableName);
        }
    }
}
