/*
 * Adds 'Default' to the allowed values of user_organisation.user_type. The column stays nullable
 * with a NULL default.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_47;

[Migration(2606220252_00)]
public class ModifyEnumUserOrganisation : Migration
{  
    public override void Up()
    {
        Execute.Sql(@"
                ALTER TABLE `user_organisation`
                MODIFY COLUMN `user_type`
                ENUM('Employee','Contractor','Visitor','Others','Default')
                NULL DEFAULT NULL;
            ");
    }

    public override void Down()
    {
        // Down requires that no row holds 'Default', because that value leaves the list.
        Execute.Sql(@"
                ALTER TABLE `user_organisation`
                MODIFY COLUMN `user_type`
                ENUM('Employee','Contractor','Visitor','Others')
                NULL DEFAULT NULL;
            ");
    }
}
