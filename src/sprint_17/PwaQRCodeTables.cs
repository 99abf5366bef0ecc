/*
 * Creates two organisation-scoped tables. pwa_qrcode_ticket_categories is keyed to an organisation
 * and an organisation division, and pwa_qrcode_default_roles is keyed to an organisation and holds
 * an acm_role_id. Each table is created, then indexed, then given foreign keys, because the keys
 * need the columns in place. Both tables share one audit layout: created_on is set on insert,
 * modified_on is refreshed by MySQL on each update, and a status byte defaults to 1.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250626213000)]
    public class PwaQRCodeTables : Migration
    {
        /// <summary>
        /// modified_on is written as raw MySQL so it can carry ON UPDATE CURRENT_TIMESTAMP, which
        /// the fluent created_on form lacks. created_by and modified_by are NOT NULL without
        /// defaults, so every insert must supply both.
        /// </summary>
        public override void Up()
        {
            // -- STEP 1 --> Create pwa_qrcode_ticket_categories Table
            Create.Table("pwa_qrcode_ticket_categories")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("division_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable();

            // -- STEP 2 --> Create Index & Foreign Keys
            Create.Index("fk-organisation_id_organisations_id_idx").OnTable("pwa_qrcode_ticket_categories").OnColumn("organisation_id");
            // The named indexes are created before the keys, so MySQL backs each key with these
            // instead of adding its own.
            Create.Index("fk-division_id_organisation_division_id_idx").OnTable("pwa_qrcode_ticket_categories").OnColumn("division_id");

            // Foreign-key names must be unique across a MySQL database, so the organisation key on
            // the second table needs a different name from this one.
            Create.ForeignKey("fk-organisation_id_organisations_id")
                .FromTable("pwa_qrcode_ticket_categories").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // Each category row must point at an existing organisation_divisions row as well as an
            // organisation.
            Create.ForeignKey("fk-division_id_organisation_division_id")
                .FromTable("pwa_qrcode_ticket_categories").ForeignColumn("division_id")
                .ToTable("organisation_divisions").PrimaryColumn("id");

            // -- STEP 1 --> Create pwa_qrcode_default_roles Table
            Create.Table("pwa_qrcode_default_roles")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("acm_role_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable();

            // -- STEP 2 --> Create Index & Foreign Keys
            Create.Index("fk-qrcode_organisation_id_organisations_id_idx").OnTable("pwa_qrcode_default_roles").OnColumn("organisation_id");

            // acm_role_id gets no foreign key or index, so the database does not check that the
            // role exists.
            Create.ForeignKey("fk-qrcode_organisation_id_organisations_id")
                .FromTable("pwa_qrcode_default_roles").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // --> Rollback: Drop foreign keys, indexes, and the tables
            Delete.ForeignKey("fk-organisation_id_organisations_id").OnTable("pwa_qrcode_ticket_categories");
            Delete.ForeignKey("fk-division_id_organisation_division_id").OnTable("pwa_qrcode_ticket_categories");
            // The indexes are dropped after their keys, since MySQL refuses to drop an index that
            // still backs a foreign key.
            Delete.Index("fk-organisation_id_organisations_id_idx").OnTable("pwa_qrcode_ticket_categories");
            Delete.Index("fk-division_id_organisation_division_id_idx").OnTable("pwa_qrcode_ticket_categories");
            // Neither table references the other, so the two tables can be dropped in either
            // order.
            Delete.Table("pwa_qrcode_ticket_categories");

            Delete.ForeignKey("fk-qrcode_organisation_id_organisations_id").OnTable("pwa_qrcode_default_roles");
            Delete.Index("fk-qrcode_organisation_id_organisations_id_idx").OnTable("pwa_qrcode_default_roles");
            Delete.Table("pwa_qrcode_default_roles");
        }
    }
}
