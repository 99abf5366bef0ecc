/*
 * Renames the two training V2 table pairs to quality management and environment management tables,
 * renames their course and register columns to match, and rewrites the module names stored in
 * acm_modules and organisation_modules. Down does the same steps in reverse with the names
 * swapped. Every rename goes through a helper that acts only when the old name exists and the new
 * one does not, so a repeated or partly applied run skips finished steps instead of failing.
 * Tables are renamed first because the column renames refer to tables by their new names.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45;

[Migration(260528153501L)]
public class RenameTrainingV2ModulesToManagementModules : Migration
{
    public override void Up()
    {
        // Course maps to quality management and register maps to environment management, and each
        // checks table is renamed along with its parent table.
        RenameTableIfNeeded("training_course_checks_v2", "quality_management_checks_v2");
        RenameTableIfNeeded("training_course_v2", "quality_management_v2");
        RenameTableIfNeeded("training_register_checks_v2", "environment_management_checks_v2");
        RenameTableIfNeeded("training_register_v2", "environment_management_v2");

        // Each call passes the type and nullability that the renamed column will have, because
        // CHANGE COLUMN redefines the whole column.
        RenameColumnIfNeeded("quality_management_checks_v2", "course_id", "quality_management_id", "INT UNSIGNED NOT NULL");
        RenameColumnIfNeeded("quality_management_v2", "course_name", "quality_management_name", "VARCHAR(255) NOT NULL");
        RenameColumnIfNeeded("quality_management_v2", "course_state", "quality_management_state", "VARCHAR(500) NOT NULL");
        RenameColumnIfNeeded("quality_management_v2", "course_state_type_id", "quality_management_state_type_id", "INT UNSIGNED NOT NULL");

        RenameColumnIfNeeded("environment_management_checks_v2", "training_register_id", "environment_management_id", "INT UNSIGNED NOT NULL");
        RenameColumnIfNeeded("environment_management_v2", "training_register_name", "environment_management_name", "VARCHAR(255) NOT NULL");
        RenameColumnIfNeeded("environment_management_v2", "training_register_state", "environment_management_state", "VARCHAR(500) NOT NULL");
        RenameColumnIfNeeded("environment_management_v2", "training_register_state_type_id", "environment_management_state_type_id", "INT UNSIGNED NOT NULL");

        // Module labels are rewritten only where the stored value matches the old name exactly.
        // This covers the plain and app- prefixed acm_modules rows with their descriptions, and
        // the modules column of organisation_modules. Once applied, a rerun finds no rows with the
        // old names and changes nothing.
        Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Quality Management',
                description = 'Quality Management Module'
            WHERE name = 'Training Courses V2';

            UPDATE acm_modules
            SET name = 'app-Quality Management',
                description = 'App Quality Management Module'
            WHERE name = 'app-Training Courses V2';

            UPDATE organisation_modules
            SET modules = 'Quality Management'
            WHERE modules = 'Training Courses V2';

            UPDATE acm_modules
            SET name = 'Environment Management',
                description = 'Environment Management Module'
            WHERE name = 'Training Register V2';

            UPDATE acm_modules
            SET name = 'app-Environment Management',
                description = 'App Environment Management Module'
            WHERE name = 'app-Training Register V2';

            UPDATE organisation_modules
            SET modules = 'Environment Management'
            WHERE modules = 'Training Register V2';
        ");
    }

    /// <summary>
    /// Tables get their training names back first, and the columns are then renamed inside those
    /// restored tables.
    /// </summary>
    public override void Down()
    {
        RenameTableIfNeeded("quality_management_checks_v2", "training_course_checks_v2");
        RenameTableIfNeeded("quality_management_v2", "training_course_v2");
        RenameTableIfNeeded("environment_management_checks_v2", "training_register_checks_v2");
        RenameTableIfNeeded("environment_management_v2", "training_register_v2");

        RenameColumnIfNeeded("training_course_checks_v2", "quality_management_id", "course_id", "INT UNSIGNED NOT NULL");
        RenameColumnIfNeeded("training_course_v2", "quality_management_name", "course_name", "VARCHAR(255) NOT NULL");
        RenameColumnIfNeeded("training_course_v2", "quality_management_state", "course_state", "VARCHAR(500) NOT NULL");
        RenameColumnIfNeeded("training_course_v2", "quality_management_state_type_id", "course_state_type_id", "INT UNSIGNED NOT NULL");

        RenameColumnIfNeeded("training_register_checks_v2", "environment_management_id", "training_register_id", "INT UNSIGNED NOT NULL");
        RenameColumnIfNeeded("training_register_v2", "environment_management_name", "training_register_name", "VARCHAR(255) NOT NULL");
        RenameColumnIfNeeded("training_register_v2", "environment_management_state", "training_register_state", "VARCHAR(500) NOT NULL");
        RenameColumnIfNeeded("training_register_v2", "environment_management_state_type_id", "training_register_state_type_id", "INT UNSIGNED NOT NULL");

        // Restores the original module names and descriptions, matching on the management names
        // that Up wrote.
        Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Training Courses V2',
                description = 'Training Courses V2 Module'
            WHERE name = 'Quality Management';

            UPDATE acm_modules
            SET name = 'app-Training Courses V2',
                description = 'App Training Courses V2 Module'
            WHERE name = 'app-Quality Management';

            UPDATE organisation_modules
            SET modules = 'Training Courses V2'
            WHERE modules = 'Quality Management';

            UPDATE acm_modules
            SET name = 'Training Register V2',
                description = 'Training Register V2 Module'
            WHERE name = 'Environment Management';

            UPDATE acm_modules
            SET name = 'app-Training Register V2',
                description = 'App Training Register V2 Module'
            WHERE name = 'app-Environment Management';

            UPDATE organisation_modules
            SET modules = 'Training Register V2'
            WHERE modules = 'Environment Management';
        ");
    }

    /// <summary>
    /// Both existence checks run while Up or Down builds its steps. The rename is skipped if the
    /// old table is missing or the new name is already taken: for example, on a second run
    /// training_course_v2 no longer exists, so nothing happens.
    /// </summary>
    private void RenameTableIfNeeded(string oldTableName, string newTableName)
    {
        if (Schema.Table(oldTableName).Exists() && !Schema.Table(newTableName).Exists())
        {
            Rename.Table(oldTableName).To(newTableName);
        }
    }

    private void RenameColumnIfNeeded(string tableName, string oldColumnName, string newColumnName, string columnDefinition)
    {
        // The check and the rename run inside a queued connection step, so they see the schema
        // after the table renames queued before them. Table and column names are inserted into the
        // SQL inside backticks, and columnDefinition replaces the column's previous type and
        // attributes.
        Execute.WithConnection((connection, transaction) =>
        {
            if (ColumnExists(connection, transaction, tableName, oldColumnName) &&
                !ColumnExists(connection, transaction, tableName, newColumnName))
            {
                ExecuteNonQuery(connection, transaction,
                    $"ALTER TABLE `{tableName}` CHANGE COLUMN `{oldColumnName}` `{newColumnName}` {columnDefinition};");
            }
        });
    }

    /// <summary>
    /// Counts matching rows in information_schema.columns for the current database only, so a table
    /// with the same name in another schema is not counted. Returns true when the count is one or
    /// more.
    /// </summary>
    private static bool ColumnExists(System.Data.IDbConnection connection, System.Data.IDbTransaction? transaction, string tableName, string columnName)
    {
        using var command = connection.CreateCommand();
        // Attaching the migration's transaction lets the query run on a connection that already
        // has a transaction open.
        command.Transaction = transaction;
        command.CommandText = @"
            SELECT COUNT(*)
            FROM information_schema.columns
            WHERE table_schema = DATABASE()
              AND table_name = @tableName
              AND column_name = @columnName;";
        AddParameter(command, "@tableName", tableName);
        AddParameter(command, "@columnName", columnName);

        // ExecuteScalar returns an object whose numeric type depends on the provider, so the count
        // is converted before it is compared.
        return System.Convert.ToInt32(command.ExecuteScalar()) > 0;
    }

    private static void AddParameter(System.Data.IDbCommand command, string name, object value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = name;
        // A null value is sent as DBNull.Value, the ADO.NET representation of SQL NULL.
        parameter.Value = value ?? System.DBNull.Value;
        command.Parameters.Add(parameter);
    }

    /// <summary>
    /// Runs one statement on the given connection and transaction and discards the count of
    /// affected rows.
    /// </summary>
    private static void ExecuteNonQuery(System.Data.IDbConnection connection, System.Data.IDbTransaction? transaction, string sql)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
