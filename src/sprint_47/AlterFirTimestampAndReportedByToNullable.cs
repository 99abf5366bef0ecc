/*
 * Makes fir_timestamp and reported_by on fir nullable, and makes them NOT NULL again on Down.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_47;

[Migration(2606240750_00)]
public class AlterFirTimestampAndReportedByToNullable : Migration
{
    private const string TableName = "fir";

    public override void Up()
    {
        // Each column is checked on its own, so if one is missing the other still changes.
        if (Schema.Table(TableName).Column("fir_timestamp").Exists())
        {
            Execute.Sql(@"
                ALTER TABLE fir
                MODIFY COLUMN fir_timestamp DATETIME NULL;
            ");
        }

        if (Schema.Table(TableName).Column("reported_by").Exists())
        {
            Execute.Sql(@"
                ALTER TABLE fir
                MODIFY COLUMN reported_by INT NULL;
            ");
        }
    }

    public override void Down()
    {
        // Before Down runs, no row may hold NULL in these columns. Under MySQL strict mode the
        // ALTER errors otherwise.
        if (Schema.Table(TableName).Column("fir_timestamp").Exists())
        {
            Execute.Sql(@"
                ALTER TABLE fir
                MODIFY COLUMN fir_timestamp DATETIME NOT NULL;
            ");
        }

        if (Schema.Table(TableName).Column("reported_by").Exists())
        {
            Execute.Sql(@"
                ALTER TABLE fir
                MODIFY COLUMN reported_by INT NOT NULL;
            ");
        }
    }
}
