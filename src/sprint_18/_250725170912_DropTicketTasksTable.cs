/*
 * Declares an empty internal class with no members, base type or Migration attribute.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18
{
    internal class _250725170912_DropTicketTasksTable
    {
    }
}
