/*
 * Adds a nullable country_code column after mobile_number using MySQL-specific SQL. Down drops the
 * column and discards any stored values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_24;

[Migration(251006154520)]
public class AddCountryCodeToWorkPermitCompanyUsers : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
                ALTER TABLE work_permit_company_users 
                ADD COLUMN country_code VARCHAR(10) NULL AFTER mobile_number;
            ");
    }

    public override void Down()
    {
        Execute.Sql(@"
                ALTER TABLE work_permit_company_users 
                DROP COLUMN country_code;
            ");
    }
}
