/*
 * Adds a nominations module by renaming existing module rows and creating the tables behind it. Up
 * first relabels two acm_modules rows and one organisation_modules row by fixed id. It then
 * creates a status lookup table, a main nominations table, and four child tables that link a
 * nomination to sites, departments, courses and users. Finally it seeds four statuses for one
 * organisation. Down drops the six tables in reverse dependency order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45
{
    /// <summary>
    /// FluentMigrator runs migrations in ascending order of this version number and uses it to
    /// record that the migration has been applied; TransactionBehavior.Default leaves transaction
    /// handling to the runner.
    /// </summary>
    [Migration(260529000000, TransactionBehavior.Default)]
    public class AddNominationModuleTables : Migration
    {
        /// <summary>
        /// Row ids matched by the Where clauses in Up; if no row has the id, the UPDATE changes
        /// nothing and raises no error.
        /// </summary>
        private readonly int NominationAcmModuleId = 117;
        private readonly int AppNominationAcmModuleId = 118;

        /// <summary>
        /// Keyed against organisation_modules, a different table from the acm_modules ids above,
        /// even though the number is the same.
        /// </summary>
        private readonly int NominationOrganisationModuleId = 117;
        /// <summary>
        /// Only used to stamp the seeded status rows, not to filter any update.
        /// </summary>
        private readonly int OrganisationId = 264;

        public AddNominationModuleTables()
        {
        }

        /// <summary>
        /// Tables are created parents first, because each ForeignKey clause needs its referenced
        /// table to exist already. The seeded statuses take identity ids in insertion order, and
        /// their position values of 1 to 4 give the order Nominate, Allocate, Publish, Remove.
        /// </summary>
        public override void Up()
        {
            // Changes only name and description; every other column of the row keeps its value.
            Update.Table("acm_modules")
                .Set(new { name = "Nominations", description = "Nominations Module" })
                .Where(new { id = NominationAcmModuleId });

            Update.Table("acm_modules")
                .Set(new { name = "app-Nominations", description = "App Nominations Module" })
                .Where(new { id = AppNominationAcmModuleId });

            // Overwrites the whole modules column of that one row with the single value
            // "Nominations".
            Update.Table("organisation_modules")
                .Set(new { modules = "Nominations" })
                .Where(new { id = NominationOrganisationModuleId });

            // Created first because training_nominations points its nomination_status_id at this
            // table's id. The AsCustom types are MySQL column types, so this migration assumes a
            // MySQL-compatible database.
            Create.Table("training_nominations_statuses")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("name").AsString(100).NotNullable()
                .WithColumn("past_tense_name").AsString(100).Nullable()
                .WithColumn("position").AsInt32().Nullable()
                .WithColumn("organisation_id").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT(4)").Nullable().WithDefaultValue(1);

            // nomination_status_id is nullable, so a nomination can exist without a status; when
            // it is set, the foreign key rejects ids that are not in
            // training_nominations_statuses.
            Create.Table("training_nominations")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("uid").AsString(255).Nullable()
                .WithColumn("start_date").AsDateTime().NotNullable()
                .WithColumn("end_date").AsDateTime().NotNullable()
                .WithColumn("nomination_status_id").AsInt32().Nullable()
                    .ForeignKey("fk_tn_status_id", "training_nominations_statuses", "id")
                .WithColumn("organisation_id").AsCustom("INT(10) UNSIGNED").Nullable()
                    .ForeignKey("fk_tn_organisation_id", "organisations", "id")
                .WithColumn("created_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT(4)").Nullable().WithDefaultValue(1);

            // Each row links one nomination to one site_id; site_id has no foreign key, so the
            // database does not check that the site exists.
            Create.Table("training_nomination_sites")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("nomination_id").AsInt32().Nullable()
                    .ForeignKey("fk_tns_nom_id", "training_nominations", "id")
                .WithColumn("site_id").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("organisation_id").AsCustom("INT(10) UNSIGNED").Nullable()
                    .ForeignKey("fk_tns_organisation_id", "organisations", "id")
                .WithColumn("created_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT(4)").Nullable().WithDefaultValue(1);

            // Same shape as the sites table, with department_id also left without a foreign key.
            Create.Table("training_nomination_departments")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("nomination_id").AsInt32().Nullable()
                    .ForeignKey("fk_tnd_nom_id", "training_nominations", "id")
                .WithColumn("department_id").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("organisation_id").AsCustom("INT(10) UNSIGNED").Nullable()
                    .ForeignKey("fk_tnd_organisation_id", "organisations", "id")
                .WithColumn("created_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT(4)").Nullable().WithDefaultValue(1);

            // Unlike site_id and department_id, course_id is a signed INT with a foreign key to
            // courses, so only existing course ids can be stored.
            Create.Table("training_nomination_courses")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("nomination_id").AsInt32().Nullable()
                    .ForeignKey("fk_tnc_nom_id", "training_nominations", "id")
                .WithColumn("course_id").AsInt32().Nullable()
                    .ForeignKey("fk_tnc_course_id", "courses", "id")
                .WithColumn("organisation_id").AsCustom("INT(10) UNSIGNED").Nullable()
                    .ForeignKey("fk_tnc_organisation_id", "organisations", "id")
                .WithColumn("created_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT(4)").Nullable().WithDefaultValue(1);

            // Links a user to a nomination and a course, with free-form remarks in LONGTEXT.
            // Unlike its sibling tables it has no organisation_id column.
            Create.Table("training_nomination_users")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("nomination_id").AsInt32().Nullable()
                    .ForeignKey("fk_tnu_nom_id", "training_nominations", "id")
                .WithColumn("course_id").AsInt32().Nullable()
                    .ForeignKey("fk_tnu_course_id", "courses", "id")
                .WithColumn("user_id").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("remarks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("created_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT(4)").Nullable().WithDefaultValue(1);

            // Insert seed data
            Insert.IntoTable("training_nominations_statuses")
                .Row(new
                {
                    name = "Nominate",
                    past_tense_name = "Nominated",
                    position = 1,
                    organisation_id = OrganisationId,
                    status = 1
                })
                .Row(new
                {
                    name = "Allocate",
                    past_tense_name = "Allocated",
                    position = 2,
                    organisation_id = OrganisationId,
                    status = 1
                })
                .Row(new
                {
                    name = "Publish",
                    past_tense_name = "Published",
                    position = 3,
                    organisation_id = OrganisationId,
                    status = 1
                })
                .Row(new
                {
                    name = "Remove",
                    past_tense_name = "Removed",
                    position = 4,
                    organisation_id = OrganisationId,
                    status = 1
                });
        }

        /// <summary>
        /// Each child table is dropped before the table it references, so no foreign key still
        /// points at a table when that table is removed. Dropping training_nominations_statuses
        /// also removes the four seeded rows.
        /// </summary>
        public override void Down()
        {
            // Holds foreign keys to training_nominations and courses, so it has to be dropped
            // before training_nominations.
            Delete.Table("training_nomination_users");
            Delete.Table("training_nomination_courses");
            Delete.Table("training_nomination_departments");
            Delete.Table("training_nomination_sites");
            // Dropped only after all four child tables that reference it are gone.
            Delete.Table("training_nominations");
            // Dropped last because training_nominations referenced it through fk_tn_status_id.
            Delete.Table("training_nominations_statuses");
        }
    }
}
