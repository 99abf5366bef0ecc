/*
 * Renames the Kiken Yochi Training and Toolbox Talk modules from their joined spellings to spaced
 * ones in three places per module: acm_modules names and descriptions for both the plain and app-
 * rows, organisation_modules.modules, and quoted entries inside
 * organisation_preferences.preferences. Down runs the same six steps with old and new values
 * swapped. Each statement matches only the exact old value, so running a direction a second time
 * changes nothing further.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(260708121500)]
    public class AddSpaceToTBTandKYTModuleNames : Migration
    {
        public override void Up()
        {
            // The plain and app- rows are renamed in the same batch so the pair keeps matching
            // names.
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Kiken Yochi Training', description = 'Kiken Yochi Training Module'
            WHERE name = 'KikenYochiTraining';

            UPDATE acm_modules
            SET name = 'app-Kiken Yochi Training', description = 'App Kiken Yochi Training Module'
            WHERE name = 'app-KikenYochiTraining';
        ");

            // The equality test matches only rows whose whole modules value is the old name.
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'Kiken Yochi Training'
            WHERE modules = 'KikenYochiTraining';
        ");

            // Search and replacement both include the surrounding double quotes, doubled because
            // they sit inside a verbatim C# string, so only whole quoted tokens change; a value
            // such as "KikenYochiTrainingX" is left alone. The LIKE filter limits the update to
            // rows that contain the token.
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""KikenYochiTraining""', '""Kiken Yochi Training""')
            WHERE preferences LIKE '%""KikenYochiTraining""%';
        ");

            // Toolbox Talk goes through the same three steps as Kiken Yochi Training above.
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Toolbox Talk', description = 'Toolbox Talk Module'
            WHERE name = 'ToolboxTalk';

            UPDATE acm_modules
            SET name = 'app-Toolbox Talk', description = 'App Toolbox Talk Module'
            WHERE name = 'app-ToolboxTalk';
        ");

            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'Toolbox Talk'
            WHERE modules = 'ToolboxTalk';
        ");

            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""ToolboxTalk""', '""Toolbox Talk""')
            WHERE preferences LIKE '%""ToolboxTalk""%';
        ");
        }

        /// <summary>
        /// Down matches the spaced names and writes back the joined ones, so any row that already
        /// used a spaced name before Up ran is changed too.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'KikenYochiTraining', description = 'KikenYochiTraining Module'
            WHERE name = 'Kiken Yochi Training';

            UPDATE acm_modules
            SET name = 'app-KikenYochiTraining', description = 'App KikenYochiTraining Module'
            WHERE name = 'app-Kiken Yochi Training';
        ");

            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'KikenYochiTraining'
            WHERE modules = 'Kiken Yochi Training';
        ");

            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""Kiken Yochi Training""', '""KikenYochiTraining""')
            WHERE preferences LIKE '%""Kiken Yochi Training""%';
        ");

            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'ToolboxTalk', description = 'ToolboxTalk Module'
            WHERE name = 'Toolbox Talk';

            UPDATE acm_modules
            SET name = 'app-ToolboxTalk', description = 'App ToolboxTalk Module'
            WHERE name = 'app-Toolbox Talk';
        ");

            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'ToolboxTalk'
            WHERE modules = 'Toolbox Talk';
        ");

            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""Toolbox Talk""', '""ToolboxTalk""')
            WHERE preferences LIKE '%""Toolbox Talk""%';
        ");
        }
    }
}
