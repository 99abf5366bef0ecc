/*
 * Changes risk_assessments.revision_number from INT to DECIMAL(12,1), which allows one decimal
 * place such as 2.5. Down changes it back to INT, which cannot store a fractional part.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260225121212)]
    public class MakeRevisionNumberToDecimal : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `risk_assessments`
            CHANGE COLUMN `revision_number` `revision_number` DECIMAL(12,1) NULL DEFAULT NULL;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `risk_assessments`
            CHANGE COLUMN `revision_number` `revision_number` INT NULL DEFAULT NULL;
        ");
        }
    }
}
