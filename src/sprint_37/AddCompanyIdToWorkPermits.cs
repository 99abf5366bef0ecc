using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// Adds company_id column to work_permits table for PTW company tracking
    /// </summary>
    [Migration(260216120001)]
    public class AddCompanyIdToWorkPermits : Migration
    {
        /// <summary>
        /// company_id is nullable so existing permits stay valid without a company; MySQL does not
        /// check NULL values against the foreign key.
        /// </summary>
        public override void Up()
        {
            // Add company_id column
            Execute.Sql(@"
            ALTER TABLE work_permits
            ADD COLUMN company_id INT(10) UNSIGNED NULL AFTER site_id;
        ");

            // Add index for performance
            Execute.Sql(@"
            ALTER TABLE work_permits
            ADD INDEX idx_work_permits_company_id (company_id);
        ");

            // Add foreign key constraint to ptw_companies
            Execute.Sql(@"
            ALTER TABLE work_permits
            ADD CONSTRAINT fk_work_permits_company
            FOREIGN KEY (company_id)
            REFERENCES ptw_companies(id);
        ");
        }

        /// <summary>
        /// The foreign key is dropped first, because MySQL will not drop an index that a foreign
        /// key depends on.
        /// </summary>
        public override void Down()
        {
            // Drop foreign key constraint first
            Execute.Sql(@"
            ALTER TABLE work_permits
            DROP FOREIGN KEY fk_work_permits_company;
        ");

            // Drop index
            Execute.Sql(@"
            ALTER TABLE work_permits
            DROP INDEX idx_work_permits_company_id;
        ");

            // Drop column
            Execute.Sql(@"
            ALTER TABLE work_permits
            DROP COLUMN company_id;
        ");
        }
    }
}
