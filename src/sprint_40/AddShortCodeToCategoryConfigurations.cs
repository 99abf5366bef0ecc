/*
 * Adds an optional short_code column of up to 10 characters to category_configurations; existing
 * rows get NULL.
 */
using FluentMigrator;

namespace  IncidentReporter.Migrations.Migrations.sprint_40;

[Migration(260413223000)]
public class AddShortCodeToCategoryConfigurations : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
                ALTER TABLE `category_configurations`
                ADD COLUMN `short_code` varchar(10) DEFAULT NULL;
            ");
    }

    /// <summary>
    /// Dropping the column discards every stored short code.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
                ALTER TABLE `category_configurations`
                DROP COLUMN `short_code`;
            ");
    }
}
