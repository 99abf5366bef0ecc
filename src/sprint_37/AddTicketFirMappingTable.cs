/*
 * Creates two mapping tables: one pairs ticket categories (rows of organisation_divisions) with
 * incident-management incident categories, and the other pairs incidents with incident-management
 * incidents. Each table has an auto-increment id, audit columns, a status flag defaulting to 1,
 * lookup indexes and cascading foreign keys. Deleting or re-keying a referenced row therefore
 * removes or updates its mappings. Down deletes both tables, which drops all stored mappings.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Infrastructure;
using System.Data;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260228121212)]
    public class AddTicketFirMappingTable : Migration
    {
        private const string CategoryTable = "ticket_fir_category_mappings";
        private const string MappingTable = "ticket_fir_mappings";
        private const string Status = "status";
        /// <summary>
        /// Passed to AsCustom, so it is raw MySQL column type text, used for every id and user
        /// column except fir_id.
        /// </summary>
        private const string IntUnsigned = "INT UNSIGNED";

        public override void Up()
        {
            CreateTicketFirCategoryMappings();
            CreateTicketFirMappings();
        }

        /// <summary>
        /// Drops the tables in reverse order of creation; neither table references the other.
        /// </summary>
        public override void Down()
        {
            Delete.Table(MappingTable);
            Delete.Table(CategoryTable);
        }

        private void CreateTicketFirCategoryMappings()
        {
            // modified_on defaults to the insert time, and MySQL resets it to the current time
            // whenever the row is updated.
            Create.Table(CategoryTable)
                .WithColumn("id").AsCustom(IntUnsigned).PrimaryKey().Identity()
                .WithColumn("ticket_category_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("fir_category_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("created_by").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("modified_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("created_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP").NotNullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP").NotNullable()
                .WithColumn(Status).AsCustom("TINYINT(1)").WithDefaultValue(1);
            // ticket_category_id gets no separate index here; InnoDB creates one for the foreign
            // key below if none exists.
            Create.Index("idx_ticket_fir_cat_fir").OnTable(CategoryTable).OnColumn("fir_category_id");
            Create.Index("idx_ticket_fir_cat_status").OnTable(CategoryTable).OnColumn(Status);
            Create.ForeignKey("fk_ticket_fir_cat_ticket_category").FromTable(CategoryTable).ForeignColumn("ticket_category_id").ToTable("organisation_divisions").PrimaryColumn("id")
              .OnDelete(Rule.Cascade)
              .OnUpdate(Rule.Cascade);
            Create.ForeignKey("fk_ticket_fir_cat_fir_category").FromTable(CategoryTable).ForeignColumn("fir_category_id").ToTable("incident_management_incident_categories").PrimaryColumn("id")
             .OnDelete(Rule.Cascade)
              .OnUpdate(Rule.Cascade);
        }

        private void CreateTicketFirMappings()
        {
            // fir_id is a signed 32-bit INT while the other id columns are unsigned; MySQL
            // requires a foreign key column to have the same type as the id it references in
            // incident_management_incidents.
            Create.Table(MappingTable)
                .WithColumn("id").AsCustom(IntUnsigned).PrimaryKey().Identity()
                .WithColumn("ticket_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("fir_id").AsInt32().NotNullable()
                .WithColumn("created_by").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("modified_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("created_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP").NotNullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP").NotNullable()
                .WithColumn(Status).AsCustom("TINYINT(1)").WithDefaultValue(1);
            Create.Index("idx_ticket_fir_ticket").OnTable(MappingTable).OnColumn("ticket_id");
            Create.Index("idx_ticket_fir_fir").OnTable(MappingTable).OnColumn("fir_id");
            Create.Index("idx_ticket_fir_status").OnTable(MappingTable).OnColumn(Status);
            // Cascade: deleting an incidents row deletes its mapping rows, and a changed incidents
            // id is carried into ticket_id.
            Create.ForeignKey("fk_ticket_fir_ticket").FromTable(MappingTable).ForeignColumn("ticket_id").ToTable("incidents").PrimaryColumn("id")
              .OnDelete(Rule.Cascade)
              .OnUpdate(Rule.Cascade);
            Create.ForeignKey("fk_ticket_fir_fir").FromTable(MappingTable).ForeignColumn("fir_id").ToTable("incident_management_incidents").PrimaryColumn("id")
             .OnDelete(Rule.Cascade)
              .OnUpdate(Rule.Cascade);
        }
    }
}
