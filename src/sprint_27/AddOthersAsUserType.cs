/*
 * Redefines the MySQL ENUM on user_organisation.user_type to add an 'Others' member, keeping the
 * column nullable with a NULL default.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_27
{
    [Migration(251031101587, TransactionBehavior.None)]
    public class AddOthersAsUserType : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE `user_organisation` 
                CHANGE COLUMN `user_type` `user_type` 
                ENUM('Employee', 'Contractor', 'Visitor', 'Others') 
                NULL DEFAULT NULL;
            ");
        }

        /// <summary>
        /// Removing 'Others' from the enum affects rows that already hold it: strict SQL mode
        /// rejects the change, and non-strict mode converts the value with a warning.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE `user_organisation` 
                CHANGE COLUMN `user_type` `user_type` 
                ENUM('Employee', 'Contractor', 'Visitor') 
                NULL DEFAULT NULL;
            ");
        }
    }
}
