/*
 * Creates department_sites, which links departments to sites and carries audit columns and a
 * status flag that defaults to 1. Both link columns are indexed, but only department_id gets a
 * foreign key here. Down undoes these steps in reverse.
 */
using FluentMigrator;
using System.Data;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(2507021803002)]
    public class CreateDepartmentSitesTable : Migration
    {
        public override void Up()
        {
            Create.Table("department_sites")
                .WithColumn("id").AsCustom("INT(11) UNSIGNED").PrimaryKey().Identity()
                .WithColumn("department_id").AsCustom("INT(11) UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT(11) UNSIGNED").NotNullable()
                .WithColumn("created_on").AsCustom("DATETIME").Nullable()
                .WithColumn("modified_on").AsCustom("DATETIME").Nullable()
                .WithColumn("created_by").AsCustom("INT(11)").Nullable()
                .WithColumn("modified_by").AsCustom("INT(11)").Nullable()
                .WithColumn("status").AsCustom("TINYINT(4)").WithDefaultValue(1);

            // Neither index is unique, so the same department and site can be linked more than
            // once.
            Create.Index("idx_department_id").OnTable("department_sites").OnColumn("department_id");
            Create.Index("idx_site_id").OnTable("department_sites").OnColumn("site_id");

            // The cascades mean that deleting a department deletes its link rows, and changing a
            // department's id rewrites department_id here.
            Create.ForeignKey("fk_department_sites_department_id")
                .FromTable("department_sites").ForeignColumn("department_id")
                .ToTable("departments").PrimaryColumn("id")
                .OnDelete(Rule.Cascade)
                .OnUpdate(Rule.Cascade);
        }

        public override void Down()
        {
            // The key is dropped before the indexes, since MySQL will not drop an index that a
            // foreign key still needs.
            Delete.ForeignKey("fk_department_sites_department_id").OnTable("department_sites");
            Delete.Index("idx_department_id").OnTable("department_sites");
            Delete.Index("idx_site_id").OnTable("department_sites");
            Delete.Table("department_sites");
        }
    }
}
