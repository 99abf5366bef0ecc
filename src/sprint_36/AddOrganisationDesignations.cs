/*
 * Adds a per-organisation designation lookup and links users to it. Up creates the
 * organisation_designations table, adds a nullable designation_id column to users, then adds a
 * foreign key from that column to the new table's id. Down undoes these steps in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36;

/// <summary>
/// FluentMigrator applies migrations in ascending order of this number and records each one once
/// applied, so the number must be unique among the project's migrations.
/// </summary>
[Migration(260216111200)]
public class AddOrganisationDesignations : Migration
{
    /// <summary>
    /// Up and Down both use this name, so the table that is created, the table that is dropped and
    /// the foreign key's target are always the same table.
    /// </summary>
    private const string TableName = "organisation_designations";

    /// <summary>
    /// The table must exist before the foreign key can reference its id. designation_id is
    /// nullable, so existing users rows stay valid without a value. status defaults to 1, and both
    /// timestamps default to the database's current date and time.
    /// </summary>
    public override void Up()
    {
        // ----------------------------
        // Create organisation_designations table
        // ----------------------------
        Create.Table(TableName)
            .WithColumn("id")
                .AsInt32()
                .PrimaryKey()
                .Identity()
            .WithColumn("name")
                .AsCustom("TEXT")
                .NotNullable()
            .WithColumn("description")
                .AsCustom("TEXT")
                .Nullable()
            .WithColumn("organisation_id")
                .AsInt32()
                .NotNullable()
            .WithColumn("created_on")
                .AsDateTime()
                .NotNullable()
                .WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on")
                .AsDateTime()
                .NotNullable()
                .WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by")
                .AsInt32()
                .NotNullable()
            .WithColumn("modified_by")
                .AsInt32()
                .Nullable()
            .WithColumn("status")
                .AsByte()
                .NotNullable()
                .WithDefaultValue(1);

        // ----------------------------
        // Add designation_id to users table
        // ----------------------------
        Alter.Table("users")
            .AddColumn("designation_id")
                .AsInt32()
                .Nullable();

        // ----------------------------
        // Add FK: users.designation_id → organisation_designations.id
        // ----------------------------
        Create.ForeignKey("fk_users_designation_id")
            .FromTable("users")
                .ForeignColumn("designation_id")
            .ToTable(TableName)
                .PrimaryColumn("id");
    }

    /// <summary>
    /// The foreign key is dropped first because neither the column it uses nor the table it
    /// references can be removed while it exists.
    /// </summary>
    public override void Down()
    {
        // ----------------------------
        // Drop FK
        // ----------------------------
        Delete.ForeignKey("fk_users_designation_id")
            .OnTable("users");

        // ----------------------------
        // Drop designation_id column from users
        // ----------------------------
        Delete.Column("designation_id")
            .FromTable("users");

        // ----------------------------
        // Drop organisation_designations table
        // ----------------------------
        Delete.Table(TableName);
    }
}
