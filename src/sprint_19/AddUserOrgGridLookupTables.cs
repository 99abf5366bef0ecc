/*
 * Builds a two-level store of saved grid filter preferences, one level for organisations and one
 * for users, and removes it on rollback. Each level has a header table that ties a uid to its
 * owner, plus a lookup table of per-module entries whose settings are kept as JSON text. A user
 * lookup row points both at its user header and at an organisation lookup row, so the user tables
 * depend on the organisation tables. Up creates each table before any foreign key that names it,
 * and Down drops the tables in reverse dependency order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// FluentMigrator runs migrations in ascending order of this number and records it once
    /// applied, so it must stay unique and unchanged after deployment.
    /// </summary>
    [Migration(250802723458)]
    public class AddUserOrgGridLookupTables : Migration
    {
        /// <summary>
        /// Every table gets the same audit columns. created_on and modified_on default to the
        /// current time on insert, created_by and modified_by have no default so inserts must
        /// supply them, and status defaults to 1.
        /// </summary>
        public override void Up()
        {
            // creating organisation_grid_filter_preferences table
            Create.Table("organisation_grid_filter_preferences")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("uid").AsString(10).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT(1)").WithDefaultValue(1).NotNullable();

            // The key is created after the table because the constraint needs organisation_id to
            // exist already.
            Create.ForeignKey("fk_org_grid_pref_org_id")
                .FromTable("organisation_grid_filter_preferences").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // creating organisation_grid_filter_preferences_lookup table
            Create.Table("organisation_grid_filter_preferences_lookup")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_filter_preferences_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("acm_module_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("preference_name").AsString(50).Nullable()
                .WithColumn("preferences_json").AsCustom("TEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT(1)").WithDefaultValue(1).NotNullable();

            // Ties each organisation lookup entry to its header. Here preference_name is nullable,
            // unlike in the user lookup table, so organisation entries may be unnamed.
            Create.ForeignKey("fk_org_grid_lookup_pref_id")
                .FromTable("organisation_grid_filter_preferences_lookup")
                .ForeignColumn("organisation_filter_preferences_id")
                .ToTable("organisation_grid_filter_preferences").PrimaryColumn("id");

            // creating user_grid_filter_preferences table
            Create.Table("user_grid_filter_preferences")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("uid").AsString(10).NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT(1)").WithDefaultValue(1).NotNullable();

            // A user header carries both a user and an organisation, and each of them is enforced
            // by its own key.
            Create.ForeignKey("fk_user_grid_pref_user_id")
                .FromTable("user_grid_filter_preferences")
                .ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");
            
            Create.ForeignKey("fk_user_grid_pref_org_id")
                .FromTable("user_grid_filter_preferences")
                .ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // creating user_grid_filter_preferences_lookup table
            Create.Table("user_grid_filter_preferences_lookup")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("user_filter_preferences_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_grid_filter_preferences_lookup_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("acm_module_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("preference_name").AsString(50).NotNullable()
                .WithColumn("preferences_json").AsCustom("TEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT(1)").WithDefaultValue(1).NotNullable();

            Create.ForeignKey("fk_user_grid_lookup_pref_id")
                .FromTable("user_grid_filter_preferences_lookup")
                .ForeignColumn("user_filter_preferences_id")
                .ToTable("user_grid_filter_preferences").PrimaryColumn("id");

            // Each user entry refers to an organisation lookup entry, so
            // organisation_grid_filter_preferences_lookup must exist before this key and must
            // outlive this table.
            Create.ForeignKey("fk_org_grid_pref_lookup_id")
                .FromTable("user_grid_filter_preferences_lookup")
                .ForeignColumn("organisation_grid_filter_preferences_lookup_id")
                .ToTable("organisation_grid_filter_preferences_lookup").PrimaryColumn("id");
        }

        /// <summary>
        /// User lookup references both user headers and organisation lookup, so it is dropped
        /// first. Organisation headers are referenced by organisation lookup, so they are dropped
        /// last. Reordering these lines would let a remaining foreign key block a drop.
        /// </summary>
        public override void Down()
        {
            Delete.Table("user_grid_filter_preferences_lookup");
            Delete.Table("user_grid_filter_preferences");
            // This drop can happen here because user_grid_filter_preferences_lookup, the only
            // table that references it, is already gone.
            Delete.Table("organisation_grid_filter_preferences_lookup");
            Delete.Table("organisation_grid_filter_preferences");
        }
    }
}
