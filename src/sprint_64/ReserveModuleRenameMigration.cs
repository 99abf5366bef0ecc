/*
 * Base class for migrations that rename a module together with its main and _checks tables and
 * every stored reference to them. A subclass supplies four names, and the static builders turn
 * them into MySQL text that Up and Down run in sequence. That text covers the table pair and its
 * foreign key, the acm_modules and organisation_modules rows, quoted names in preferences, three
 * prefixed page flag keys, and the table names recorded in module_table_configs and
 * module_id_table_mapping. Up matches the old name in both its given and lower-case spelling; Down
 * writes back the given spelling only.
 */
namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    using System.Linq;

    using FluentMigrator;

    public abstract class ReserveModuleRenameMigration : Migration
    {
        private const string AppPrefix = "app-";

        protected abstract string ReserveModule { get; }
        protected abstract string ModuleName { get; }
        protected abstract string TableName { get; }
        protected abstract string PageFlagPrefix { get; }

        /// <summary>
        /// This is the old table name and the second spelling that Up matches; for a ReserveModule
        /// of "R7" it is "r7".
        /// </summary>
        private string ReserveTable => this.ReserveModule.ToLowerInvariant();

        public override void Up()
        {
            // For "R7" this gives ["r7", "R7"]. If ReserveModule is already lower-case, both
            // entries are equal, which only repeats an IN value, a LIKE test and a REPLACE that
            // changes nothing.
            var fromNames = new[] { this.ReserveTable, this.ReserveModule };

            this.Execute.Sql(RenameTablesSql(this.ReserveTable, this.TableName));
            this.Execute.Sql(RenameModuleRowsSql(fromNames, this.ModuleName));
            this.Execute.Sql(RenamePreferencesSql(fromNames, this.ModuleName));
            this.Execute.Sql(RenamePageFlagsSql(this.ReserveModule, this.PageFlagPrefix));
            this.Execute.Sql(RenameTableReferencesSql(this.ReserveTable, this.TableName));
        }

        public override void Down()
        {
            // Down matches only ModuleName and restores ReserveModule as given, not its lower-case
            // form. Its steps run in the reverse of Up's order.
            var fromNames = new[] { this.ModuleName };

            this.Execute.Sql(RenameTableReferencesSql(this.TableName, this.ReserveTable));
            this.Execute.Sql(RenameTablesSql(this.TableName, this.ReserveTable));
            this.Execute.Sql(RenameModuleRowsSql(fromNames, this.ReserveModule));
            this.Execute.Sql(RenamePreferencesSql(fromNames, this.ReserveModule));
            this.Execute.Sql(RenamePageFlagsSql(this.PageFlagPrefix, this.ReserveModule));
        }

        /// <summary>
        /// For "r7" this gives "fk_r7_checks_r7_id". The name is 14 characters plus twice the table
        /// name, so MySQL's 64-character identifier limit caps table names at 25 characters.
        /// </summary>
        private static string ChecksForeignKey(string table) => $"fk_{table}_checks_{table}_id";

        private static string QuotedList(System.Collections.Generic.IEnumerable<string> names) =>
            string.Join(", ", names.Select(name => "'" + name + "'"));

        /// <summary>
        /// This needs the tables {from} and {from}_checks, the columns {from}_state,
        /// {from}_state_type_id and {from}_id, and the key named by ChecksForeignKey(from). The key
        /// is dropped before the renames and rebuilt afterwards against the renamed table.
        /// </summary>
        private static string RenameTablesSql(string from, string to) =>
            $@"
            ALTER TABLE {from}_checks
                DROP FOREIGN KEY {ChecksForeignKey(from)};

            ALTER TABLE {from}
                CHANGE COLUMN {from}_state
                    {to}_state VARCHAR(500) NOT NULL,
                CHANGE COLUMN {from}_state_type_id
                    {to}_state_type_id INT UNSIGNED NOT NULL;

            ALTER TABLE {from}_checks
                CHANGE COLUMN {from}_id {to}_id INT NOT NULL;

            RENAME TABLE {from} TO {to};
            RENAME TABLE {from}_checks TO {to}_checks;

            ALTER TABLE {to}_checks
                ADD CONSTRAINT {ChecksForeignKey(to)}
                FOREIGN KEY ({to}_id)
                REFERENCES {to} (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;";

        private static string RenameModuleRowsSql(string[] fromNames, string to)
        {
            var fromSql = QuotedList(fromNames);
            // Prefixing each old name gives the app module names, for example 'app-r7', 'app-R7'.
            var prefixedFromSql = QuotedList(fromNames.Select(name => AppPrefix + name));

            return $@"
            UPDATE acm_modules
            SET name = '{to}', description = '{to} Module'
            WHERE name IN ({fromSql});

            UPDATE acm_modules
            SET name = '{AppPrefix}{to}', description = 'App {to} Module'
            WHERE name IN ({prefixedFromSql});

            UPDATE organisation_modules
            SET modules = '{to}'
            WHERE modules IN ({fromSql});

            UPDATE organisation_modules
            SET modules = '{AppPrefix}{to}'
            WHERE modules IN ({prefixedFromSql});";
        }

        private static string RenamePreferencesSql(string[] fromNames, string to)
        {
            var replacements = "preferences";
            foreach (var name in fromNames)
            {
                // Each pass wraps the previous expression, so ["r7", "R7"] yields
                // REPLACE(REPLACE(preferences, '"r7"', '"X"'), '"R7"', '"X"'), where X is the new
                // name. fromNames must not be empty, or the WHERE clause built below has no
                // condition.
                replacements = $"REPLACE({replacements}, '\"{name}\"', '\"{to}\"')";
            }

            var searchSql = string.Join(
                " OR ",
                fromNames.Select(name => "preferences LIKE '%\"" + name + "\"%'"));

            return $@"
            UPDATE organisation_preferences
            SET preferences = {replacements}
            WHERE {searchSql};";
        }

        private static string RenamePageFlagsSql(string fromPrefix, string toPrefix)
        {
            var suffixes = new[] { "UIDFormatOptions", "TypeShortCode", "_SSC" };

            // This produces one UPDATE per suffix. With the prefixes "R7" and
            // "NonConformanceReport", R7_SSC becomes NonConformanceReport_SSC.
            return string.Concat(suffixes.Select(suffix => $@"
            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, '{fromPrefix}{suffix}', '{toPrefix}{suffix}')
            WHERE page_flags LIKE '%{fromPrefix}{suffix}%';"));
        }

        /// <summary>
        /// checks_table and checks_id_column stay NULL where they were NULL and otherwise take the
        /// new names. Mapping rows are found by their old checks table name.
        /// </summary>
        private static string RenameTableReferencesSql(string from, string to) =>
            $@"
            UPDATE module_table_configs
            SET table_name = '{to}',
                checks_table = IF(checks_table IS NULL, NULL, '{to}_checks'),
                checks_id_column = IF(checks_id_column IS NULL, NULL, '{to}_id')
            WHERE table_name = '{from}';

            UPDATE module_id_table_mapping
            SET table_name = '{to}_checks',
                entity_id_column_name = '{to}_id'
            WHERE table_name = '{from}_checks';";
    }
}
