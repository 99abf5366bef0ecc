/*
 * Adds a nullable integer site_id column to pwa_default_courses, so existing rows hold NULL until
 * set; Down drops the column and its values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_28
{
    [Migration(251107102505, TransactionBehavior.None)]
    public class AddSiteIdToPwaDefaultCoursesTable : Migration
    {
        public override void Up()
        {
            Alter.Table("pwa_default_courses")
                .AddColumn("site_id")
                    .AsInt32().Nullable();
        }

        public override void Down()
        {
            Delete.Column("site_id")
                .FromTable("pwa_default_courses");
        }
    }
}
