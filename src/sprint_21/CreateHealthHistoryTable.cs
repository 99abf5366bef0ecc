/*
 * Creates the health_history table of comments tied to an entity, with indexes on entity_id and
 * commented_by and a foreign key from commented_by to users.id. Down removes these objects again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250819151500)]
    public class CreateHealthHistoryTable : Migration
    {
        public override void Up()
        {
            // entity_id has no foreign key, so the ENUM in entity_type ('Health' or 'HealthType')
            // is what says which kind of record the id points at. status defaults to 1 and
            // created_on to the current time.
            Create.Table("health_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().Nullable()
                .WithColumn("entity_type").AsCustom("ENUM('Health','HealthType')").NotNullable()
                .WithColumn("comments").AsCustom("MEDIUMTEXT").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("commented_by").AsCustom("INT UNSIGNED").NotNullable();

            Create.Index("idx_health_history_entity_id")
                .OnTable("health_history")
                .OnColumn("entity_id");

            Create.Index("idx_health_history_commented_by")
                .OnTable("health_history")
                .OnColumn("commented_by");

            Create.ForeignKey("fk_health_history_commented_by")
                .FromTable("health_history").ForeignColumn("commented_by")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign key goes first, since MySQL can refuse to drop an index that a foreign
            // key still relies on.
            Delete.ForeignKey("fk_health_history_commented_by").OnTable("health_history");
            Delete.Index("idx_health_history_entity_id").OnTable("health_history");
            Delete.Index("idx_health_history_commented_by").OnTable("health_history");
            Delete.Table("health_history");
        }
    }
}
