/*
 * Registers two chatbot modules in acm_modules, both with status 1: one for the portal and one
 * prefixed app- for app users. Only the portal module is also added to organisation_modules, as
 * neither mandatory nor visible. Down deletes from organisation_modules first, then from
 * acm_modules, reversing Up's order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250808110605, TransactionBehavior.Default)]
    public class InsertBrirovelChatbotModules : Migration
    {
        public override void Up()
        {
          
            Execute.Sql(@"
                INSERT INTO acm_modules (name, description, status)
                VALUES 
                    ('Brirovel Chatbot', 'Module for chatbot assistance in the portal', 1),
                    ('app-Brirovel Chatbot', 'Chatbot interface for app users', 1);");

            Execute.Sql(@"
                INSERT INTO organisation_modules (modules, is_mandatory, is_visible)
                VALUES 
                    ('Brirovel Chatbot', 0, 0);");
        }

        public override void Down()
        {
            Execute.Sql(@"
                DELETE FROM organisation_modules 
                WHERE modules IN ('Brirovel Chatbot');");

            Execute.Sql(@"
                DELETE FROM acm_modules 
                WHERE name IN ('Brirovel Chatbot', 'app-Brirovel Chatbot');");
        }
    }
}
