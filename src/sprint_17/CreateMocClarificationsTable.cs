/*
 * Creates moc_clarifications, which holds clarification text for each moc, approver and user along
 * with an optional answer. Down drops the table and all its rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    /// <summary>
    /// This file is used to create moc_clarifications table
    /// </summary>
    [Migration(250721120001)]
    public class CreateMocClarificationsTable : Migration
    {
        public override void Up()
        {
            // New rows start as Pending with status 1 and the current time in created_on. Answer,
            // clarified_by and the modified columns stay NULL until they are filled. The id
            // columns are plain integers with no foreign keys, so the database does not check that
            // they point at existing rows.
            Create.Table("moc_clarifications")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("moc_id").AsInt32().NotNullable()
                .WithColumn("approver_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsInt32().NotNullable()
                .WithColumn("clarification").AsCustom("TEXT").NotNullable()
                .WithColumn("answer").AsCustom("TEXT").Nullable()
                .WithColumn("clarification_status").AsCustom("ENUM('Pending', 'Clarified')").NotNullable().WithDefaultValue("Pending")
                .WithColumn("clarified_by").AsInt32().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsInt32().NotNullable().WithDefaultValue(1);
        }

        public override void Down()
        {
            Delete.Table("moc_clarifications");
        }
    }
}
