/*
 * Renames training nomination statuses 1 and 2 to Draft/Drafted and Nominate/Nominated, and
 * deletes statuses 3 and 4.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    [Migration(260605000000)]
    public class UpdateNominationStatusesTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            UPDATE training_nominations_statuses
            SET name = 'Draft', past_tense_name = 'Drafted' WHERE id = 1;

            UPDATE training_nominations_statuses
            SET name = 'Nominate', past_tense_name = 'Nominated' WHERE id = 2;

            DELETE FROM training_nominations_statuses
            WHERE id IN (3,4);");
        }

        /// <summary>
        /// Down is empty, so rollback keeps the renamed and deleted statuses.
        /// </summary>
        public override void Down() { }
    }
}
