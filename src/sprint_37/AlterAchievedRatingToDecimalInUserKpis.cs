/*
 * Clamps user KPI achieved ratings to at most 5, then turns the column into DECIMAL(3,2), which
 * holds values up to 9.99.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37;

[Migration(260317165000)]
public class AlterAchievedRatingToDecimalInUserKpis : Migration
{
    public override void Up()
    {
        // Disable safe update mode
        Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

        // Update values > 5 to 5
        Execute.Sql(@"
            UPDATE user_kpis
            SET achieved_rating = 5
            WHERE achieved_rating > 5;
        ");

        // Re-enable safe update mode
        Execute.Sql("SET SQL_SAFE_UPDATES = 1;");

        // The clamp runs first: a rating such as 12 would not fit DECIMAL(3,2), while 7 has
        // already become 5 and is stored as 5.00.
        Execute.Sql(@"
            ALTER TABLE user_kpis 
            MODIFY COLUMN achieved_rating DECIMAL(3,2) NULL;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE user_kpis 
            MODIFY COLUMN achieved_rating INT NULL
        ");
    }
}
