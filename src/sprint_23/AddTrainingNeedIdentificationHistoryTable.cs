/*
 * Creates a history table that stores a required text comment against an entity, identified by
 * entity_id and entity_type. There are no foreign keys, so entity_id is not checked against any
 * table. created_by has no default, so every insert must supply it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23;

[Migration(250913172200)]
public class AddTrainingNeedIdentificationHistoryTable : Migration
{
    public override void Up()
    {
        Create.Table("training_need_identification_history")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("entity_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("entity_type").AsCustom("ENUM('Tni')").NotNullable()
            .WithColumn("comment").AsCustom("TEXT").NotNullable()

            // Audit
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);
    }

    public override void Down()
    {
        Delete.Table("training_need_identification_history");       
    }
}
