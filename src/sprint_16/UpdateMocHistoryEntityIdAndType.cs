using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250623121010)]
public class UpdateMocHistoryEntityIdAndType : Migration
{
    public override void Up()
    {
        Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

        // Rename moc_id to entity_id
        Execute.Sql(@"
                ALTER TABLE moc_history
                CHANGE COLUMN moc_id entity_id INT NOT NULL;
            ");

        // Add entity_type column with default 1
        Execute.Sql(@"
                ALTER TABLE moc_history
                ADD COLUMN entity_type TINYINT NOT NULL DEFAULT 1 AFTER entity_id;
            ");

        // Ensure all existing records get entity_type = 1
        Execute.Sql(@"
                UPDATE moc_history
                SET entity_type = 1;
            ");

        // Drop old foreign key constraint
        Execute.Sql(@"
                ALTER TABLE moc_history
                DROP FOREIGN KEY moc_history_ibfk_1;
            ");

        // Add new foreign key constraint with updated name
        Execute.Sql(@"
                ALTER TABLE moc_history
                ADD CONSTRAINT fk_moc_history_entity_moc FOREIGN KEY (entity_id)
                REFERENCES moc_requests(id);
            ");

        Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
    }

    public override void Down()
    {
        Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

        // Drop new foreign key constraint
        Execute.Sql(@"
                ALTER TABLE moc_history
                DROP FOREIGN KEY fk_moc_history_entity_moc;
            ");

        // Remove entity_type column
        Execute.Sql(@"
                ALTER TABLE moc_history
                DROP COLUMN entity_type;
            ");

        // Rename entity_id back to moc_id
        Execute.Sql(@"
                ALTER TABLE moc_history
                CHANGE COLUMN entity_id moc_id INT NOT NULL;
            ");

        // Add back the original foreign key constraint
        Execute.Sql(@"
                ALTER TABLE moc_history
                ADD CONSTRAINT moc_history_ibfk_1 FOREIGN KEY (moc_id)
                REFERENCES moc_requests(id);
            ");

        Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
    }
}
