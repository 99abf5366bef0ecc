/*
 * Creates the tables for a health module. The tables are requests, the checks stored against each
 * request, and a per-organisation list of ordered statuses. Each status row has a name and a
 * past-tense name. Foreign keys link requests to organisations, sites and departments, and link
 * checks to requests. Every active organisation is then seeded with two statuses. Down drops the
 * three tables, with the checks dropped before the requests they reference.
 */
using System.Data;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250824123312)]
    public class CreateHealthModuleTables : Migration
    {
        public override void Up()
        {
            Create.Table("health_requests")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("uid").AsString(100).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("location").AsString(100).Nullable()
                .WithColumn("department_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("initiated_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("health_status_id").AsInt32().NotNullable()
                .WithColumn("description").AsString(1000).Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable()
                .WithColumn("due_date").AsDateTime().Nullable(); 

            // Deleting or re-keying an organisation cascades to its health requests, so its
            // requests disappear with it.
            Create.ForeignKey("fk_health_requests_organisation_id")
                .FromTable("health_requests").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id")
                .OnDeleteOrUpdate(Rule.Cascade);

            // site_id is nullable, so deleting a site keeps the request and clears its site. An id
            // change still cascades.
            Create.ForeignKey("fk_health_requests_site_id")
                .FromTable("health_requests").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id")
                .OnDelete(Rule.SetNull)
                .OnUpdate(Rule.Cascade);

            // With no delete rule, a department cannot be deleted while any health request still
            // points to it. An id change cascades.
            Create.ForeignKey("fk_health_requests_department_id")
                .FromTable("health_requests").ForeignColumn("department_id")
                .ToTable("departments").PrimaryColumn("id")
                .OnDelete(Rule.None)
                .OnUpdate(Rule.Cascade);

            Create.Table("health_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("health_id").AsInt32().NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable();

            // No delete or update rule is given, so the database default applies. A request that
            // still has checks cannot be deleted.
            Create.ForeignKey("health_checks_ibfk_1")
                .FromTable("health_checks").ForeignColumn("health_id")
                .ToTable("health_requests").PrimaryColumn("id");

            // position orders an organisation's statuses. The seed below uses 0 for Draft and 1
            // for Submit.
            Create.Table("health_organisation_statuses")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("past_tense_name").AsString(100).NotNullable()
                .WithColumn("position").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable();

            Create.ForeignKey("health_organisation_statuses_ibfk_1")
                .FromTable("health_organisation_statuses").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // For each organisation with status 1, this inserts two rows: Draft/Drafted at
            // position 0 and Submit/Submitted at position 1. The rows are attributed to user 1.
            // With three active organisations this adds six rows. Organisations created later get
            // no rows from this migration.
            Execute.Sql(@"
            INSERT INTO health_organisation_statuses 
            (organisation_id, name, past_tense_name, position, status, created_by, modified_by)
            SELECT o.id, 'Draft', 'Drafted', 0, 1, 1, 1 FROM organisations o WHERE o.status = 1;

            INSERT INTO health_organisation_statuses 
            (organisation_id, name, past_tense_name, position, status, created_by, modified_by)
            SELECT o.id, 'Submit', 'Submitted', 1, 1, 1, 1 FROM organisations o WHERE o.status = 1;
        ");
        }

        public override void Down()
        {
            // health_organisation_statuses and health_checks reference other tables, so they are
            // dropped first. Dropping health_requests last avoids its incoming foreign key
            // blocking the drop.
            Delete.Table("health_organisation_statuses");
            Delete.Table("health_checks");
            Delete.Table("health_requests");
        }
    }
}
