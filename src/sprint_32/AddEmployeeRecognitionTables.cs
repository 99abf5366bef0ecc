/*
 * Creates the employee_recognition table, which stores a description and a path, both up to 1000
 * characters. Each record belongs to one organisation, held in a required unsigned organisation_id
 * with its own index and a foreign key to organisations.id. Down removes the key, then the index,
 * then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_32
{
    [Migration(251208121000)]
    public class AddEmployeeRecognitionTables : Migration
    {
        private const string TableName = "employee_recognition";

        private const string ColId = "id";
        private const string ColDescription = "description";
        private const string ColPath = "path";
        private const string ColCreatedOn = "created_on";
        private const string ColCreatedBy = "created_by";
        private const string ColModifiedOn = "modified_on";
        private const string ColModifiedBy = "modified_by";
        private const string ColOrganisationId = "organisation_id";

        /// <summary>
        /// Types are given as raw MySQL so that the id, audit and organisation columns are
        /// unsigned. For the foreign key, organisation_id must match the type of organisations.id.
        /// </summary>
        private const string IntUnsigned = "INT(10) UNSIGNED";
        private const string DateTimeType = "DATETIME";
        private const string IndexOrgId = "idx_employee_recognition_organisation_id";
        private const string ForeignKeyOrgId = "fk_employee_recognition_organisation_id";

        // Defaults
        private const int MaxStringLength = 1000;

        public override void Up()
        {
            // created_on is filled in by the database at insert time, while modified_on starts as
            // NULL and created_by may be NULL.
            Create.Table(TableName)
                .WithColumn(ColId).AsCustom(IntUnsigned).PrimaryKey().Identity()
                .WithColumn(ColDescription).AsString(MaxStringLength).Nullable() 
                .WithColumn(ColPath).AsString(MaxStringLength).Nullable()       
                .WithColumn(ColCreatedOn).AsCustom(DateTimeType).WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn(ColCreatedBy).AsCustom(IntUnsigned).Nullable()
                .WithColumn(ColModifiedOn).AsCustom(DateTimeType).Nullable().WithDefaultValue(null)
                .WithColumn(ColModifiedBy).AsCustom(IntUnsigned).Nullable()
                .WithColumn(ColOrganisationId).AsCustom(IntUnsigned).NotNullable();

            Create.Index(IndexOrgId)
                .OnTable(TableName).OnColumn(ColOrganisationId).Ascending();

            // ColId is reused as the target column because the key in organisations is also named
            // id.
            Create.ForeignKey(ForeignKeyOrgId)
                .FromTable(TableName).ForeignColumn(ColOrganisationId)
                .ToTable("organisations").PrimaryColumn(ColId);
        }

        /// <summary>
        /// MySQL will not drop an index that a foreign key still needs, so the key is dropped
        /// first.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey(ForeignKeyOrgId).OnTable(TableName);
            Delete.Index(IndexOrgId).OnTable(TableName);
            Delete.Table(TableName);
        }
    }
}
