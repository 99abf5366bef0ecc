/*
 * Creates a table of gate one-time codes for visitor entries and drops it on rollback. Each row
 * ties a code to a visitor_management_id, organisation, user, country code and mobile number, and
 * carries a required expiry time.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_53
{
    /// <summary>
    /// Creates the visitor_gate_otps table.
    ///
    /// Stores the one-time passwords issued for visitor entry at the gate,
    /// together with the mobile number they were issued for and their expiry.
    /// </summary>
    [Migration(260804010000)]
    public class AddVisitorGateOtpsTable : Migration
    {
        /// <summary>
        /// Lookups by visitor entry, organisation or code value are indexed, but no column is
        /// unique or has a foreign key, so the same code can appear in several rows. The database
        /// does not enforce expiry, created_on has no default, and status defaults to 1.
        /// </summary>
        public override void Up()
        {
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS `visitor_gate_otps` (
                `id`                    INT(11)      NOT NULL AUTO_INCREMENT,
                `visitor_management_id` INT(11)      NOT NULL,
                `organisation_id`       INT(11)      NOT NULL,
                `user_id`               INT(11)      NOT NULL,
                `otp`                   VARCHAR(10)  NOT NULL,
                `country_code`          VARCHAR(10)  NOT NULL,
                `mobile_number`         VARCHAR(20)  NOT NULL,
                `created_on`            DATETIME     NOT NULL,
                `expires_on`            DATETIME     NOT NULL,
                `status`                TINYINT(1)   NOT NULL DEFAULT 1,
                PRIMARY KEY (`id`),
                INDEX `idx_vgo_vm_id`  (`visitor_management_id`),
                INDEX `idx_vgo_org_id` (`organisation_id`),
                INDEX `idx_vgo_otp`    (`otp`)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;
        ");
        }

        /// <summary>
        /// Dropping the table discards every stored code.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS `visitor_gate_otps`;
        ");
        }
    }
}
