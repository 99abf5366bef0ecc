/*
 * Renames pssr_history.pssr_id to entity_id, makes it INT UNSIGNED NOT NULL and adds a NOT NULL
 * ENUM entity_type after it. Existing rows take the first listed value, 'PssrHistory'. Down
 * reverses these steps and returns the column to a signed INT.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

/// <summary>
/// FluentMigrator applies migrations in ascending version order. This number, 251606100200, is
/// larger than the others here, so this migration runs after them.
/// </summary>
[Migration(251606100200)]
public class AddEntityTypeAndRenamePssrId : Migration
{
    public override void Up()
    {
        Rename.Column("pssr_id").OnTable("pssr_history").To("entity_id");

        // This runs after the rename, so it must use the new column name.
        Execute.Sql("ALTER TABLE pssr_history MODIFY entity_id INT UNSIGNED NOT NULL;");

        // Add column entity_type
        Execute.Sql("ALTER TABLE pssr_history ADD COLUMN entity_type ENUM('PssrHistory', 'PssrAttachment') NOT NULL AFTER entity_id;");
    }

    public override void Down()
    {
        Delete.Column("entity_type").FromTable("pssr_history");

        Rename.Column("entity_id").OnTable("pssr_history").To("pssr_id");

        // Down has already renamed the column at this point, so it uses the old name pssr_id.
        Execute.Sql("ALTER TABLE pssr_history MODIFY pssr_id INT NOT NULL;");
    }
}
