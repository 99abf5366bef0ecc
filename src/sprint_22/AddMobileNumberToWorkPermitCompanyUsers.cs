/*
 * Adds an optional mobile_number column to work_permit_company_users through raw MySQL, and drops
 * it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250916114510, TransactionBehavior.Default)]
    public class AddMobileNumberToWorkPermitCompanyUsers : Migration
    {
        public override void Up()
        {
            // AFTER user_email is MySQL syntax that places the new column directly after
            // user_email. VARCHAR(20) caps stored numbers at 20 characters.
            Execute.Sql(@"
            ALTER TABLE work_permit_company_users 
            ADD COLUMN mobile_number VARCHAR(20) NULL AFTER user_email;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE work_permit_company_users 
            DROP COLUMN mobile_number;
        ");
        }
    }

}
