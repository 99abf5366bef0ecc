/*
 * A FluentMigrator migration that lets user_organisation.user_type hold 'Visitor' and adds a
 * user_organisation_visitors table linking a visitor user, an organisation and the user being
 * visited. Down undoes both steps in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number and records each one it
    /// has applied.
    /// </summary>
    [Migration(250812111510)]
    public class CreateUserOrganisationVisitorsTable : Migration
    {
        /// <summary>
        /// The ENUM change uses raw MySQL SQL. MODIFY COLUMN replaces the whole value list, so
        /// 'Employee' and 'Contractor' must be repeated or they would be dropped.
        /// </summary>
        public override void Up()
        {
            // Update user_type ENUM to include 'Visitor' role
            Execute.Sql(@"
                ALTER TABLE user_organisation
                MODIFY COLUMN user_type ENUM('Employee', 'Contractor', 'Visitor');
            ");

            // Each reference column must have the same type as the id it points to, or MySQL
            // rejects the foreign key. New rows get status 1 and the current time for created_on
            // and modified_on unless values are supplied.
            Create.Table("user_organisation_visitors")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()                      // FK to users.id (visitor user)
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()              // FK to organisations.id
                .WithColumn("person_to_visit_user_id").AsCustom("INT UNSIGNED").NotNullable()      // FK to users.id (employee to visit)
                .WithColumn("purpose_of_visit").AsString(255).Nullable()
                .WithColumn("visitor_entry_time").AsDateTime().Nullable()
                .WithColumn("visitor_expected_exit_time").AsDateTime().Nullable()
                .WithColumn("visitor_actual_exit_time").AsDateTime().Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable();

            // Foreign Keys
            Create.ForeignKey("FK_user_org_visitors_user_id")
                .FromTable("user_organisation_visitors").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("FK_user_org_visitors_organisation_id")
                .FromTable("user_organisation_visitors").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // This column and user_id both reference users, so one row points at two different
            // users.
            Create.ForeignKey("FK_user_org_visitors_person_to_visit_user_id")
                .FromTable("user_organisation_visitors").ForeignColumn("person_to_visit_user_id")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Dropping the table first also removes its three foreign keys. If any row still holds
            // 'Visitor', narrowing the ENUM can fail or blank that value, depending on the MySQL
            // SQL mode.
            Delete.Table("user_organisation_visitors");
            
            // Remove 'Visitor' from user_type ENUM
            Execute.Sql(@"
                ALTER TABLE user_organisation 
                MODIFY COLUMN user_type ENUM('Employee', 'Contractor');
            ");
        }
    }
}
