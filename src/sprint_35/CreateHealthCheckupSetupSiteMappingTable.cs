/*
 * Creates health_checkup_setup_site_mapping, which links a health checkup setup to a site in
 * incident_locations. Each link goes through a named foreign key, and a status flag defaults to 1.
 * Up has no existence check, so it fails if the table already exists, while Down drops the table
 * only when it is present.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260119100000)]
    public class CreateHealthCheckupSetupSiteMappingTable : Migration
    {
        public override void Up()
        {
            Create.Table(@"health_checkup_setup_site_mapping")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("setup_id").AsInt32().NotNullable()
                    .ForeignKey("fk_hcssm_setup_id", "health_checkup_setup", "id")
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                    .ForeignKey("fk_hcssm_site_id", "incident_locations", "id")
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);
        }

        public override void Down()
        {
            if (Schema.Table(@"health_checkup_setup_site_mapping").Exists())
            {
                Delete.Table(@"health_checkup_setup_site_mapping");
            }
        }
    }
}
