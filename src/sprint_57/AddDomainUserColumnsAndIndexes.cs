/*
 * Gives organisations a unique sub_domain and an (id, status) index. It also ties user_logins rows
 * to an organisation, replacing the per-user and per-email unique keys with one key on user and
 * organisation, plus a foreign key. Every step is guarded by an existence check through
 * FluentMigrator's Schema API, so a run that stopped partway can be repeated. Down undoes the
 * steps in reverse and finally restores the two old keys.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_57
{
    [Migration(260826121200)]
    public class AddDomainUserColumnsAndIndexes : Migration
    {
        /// <summary>
        /// These names are used by the existence checks, while the SQL strings repeat them
        /// literally, so renaming one means changing both places.
        /// </summary>
        private const string OrganisationsTable = "organisations";
        private const string UserLoginsTable = "user_logins";
        private const string OrganisationSubDomainIndex = "uq_organisations_sub_domain";
        private const string OrganisationIdStatusIndex = "idx_organisations_id_status";
        private const string UserLoginUserOrgIndex = "uq_user_logins_user_org";
        private const string UserLoginOrganisationForeignKey = "fk_user_logins_organisation";

        public override void Up()
        {
            if (!Schema.Table(OrganisationsTable).Column("sub_domain").Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `organisations`
                ADD COLUMN `sub_domain` VARCHAR(255) NULL DEFAULT NULL;
            ");
            }

            // MySQL allows many NULLs under a unique key, so organisations without a sub_domain do
            // not conflict with each other.
            if (!Schema.Table(OrganisationsTable).Index(OrganisationSubDomainIndex).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `organisations`
                ADD UNIQUE KEY `uq_organisations_sub_domain` (`sub_domain`);
            ");
            }

            if (!Schema.Table(OrganisationsTable).Index(OrganisationIdStatusIndex).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `organisations`
                ADD INDEX `idx_organisations_id_status` (`id`, `status`);
            ");
            }

            if (!Schema.Table(UserLoginsTable).Column("organisation_id").Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_logins`
                ADD COLUMN `organisation_id` INT UNSIGNED NULL DEFAULT NULL AFTER `user_id`;
            ");
            }

            // Dropping these two keys lets the same user id or email appear in several login rows,
            // one per organisation.
            if (Schema.Table(UserLoginsTable).Index("user_id_UNIQUE").Exists())
            {
                Execute.Sql(@"
                DROP INDEX `user_id_UNIQUE` ON `user_logins`;
            ");
            }

            if (Schema.Table(UserLoginsTable).Index("email_UNIQUE").Exists())
            {
                Execute.Sql(@"
                DROP INDEX `email_UNIQUE` ON `user_logins`;
            ");
            }

            // Rows whose organisation_id is NULL escape this key, so one user can have several
            // such rows.
            if (!Schema.Table(UserLoginsTable).Index(UserLoginUserOrgIndex).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_logins`
                ADD UNIQUE KEY `uq_user_logins_user_org` (`user_id`, `organisation_id`);
            ");
            }

            // Without an ON DELETE clause, MySQL refuses to delete an organisation that a login
            // still references.
            if (!Schema.Table(UserLoginsTable).Constraint(UserLoginOrganisationForeignKey).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_logins`
                ADD CONSTRAINT `fk_user_logins_organisation`
                FOREIGN KEY (`organisation_id`) REFERENCES `organisations` (`id`);
            ");
            }
        }

        public override void Down()
        {
            // The foreign key is removed first, because organisation_id cannot be dropped while a
            // constraint references it.
            if (Schema.Table(UserLoginsTable).Constraint(UserLoginOrganisationForeignKey).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_logins`
                DROP FOREIGN KEY `fk_user_logins_organisation`;
            ");
            }

            if (Schema.Table(UserLoginsTable).Index(UserLoginUserOrgIndex).Exists())
            {
                Execute.Sql(@"
                DROP INDEX `uq_user_logins_user_org` ON `user_logins`;
            ");
            }

            if (Schema.Table(UserLoginsTable).Column("organisation_id").Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_logins`
                DROP COLUMN `organisation_id`;
            ");
            }

            if (Schema.Table(OrganisationsTable).Index(OrganisationIdStatusIndex).Exists())
            {
                Execute.Sql(@"
                DROP INDEX `idx_organisations_id_status` ON `organisations`;
            ");
            }

            if (Schema.Table(OrganisationsTable).Index(OrganisationSubDomainIndex).Exists())
            {
                Execute.Sql(@"
                DROP INDEX `uq_organisations_sub_domain` ON `organisations`;
            ");
            }

            if (Schema.Table(OrganisationsTable).Column("sub_domain").Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `organisations`
                DROP COLUMN `sub_domain`;
            ");
            }

            // Re-adding these keys only succeeds if no two user_logins rows share a user_id, or an
            // email; otherwise the ALTER fails.
            if (!Schema.Table(UserLoginsTable).Index("user_id_UNIQUE").Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_logins`
                ADD UNIQUE KEY `user_id_UNIQUE` (`user_id`);
            ");
            }

            if (!Schema.Table(UserLoginsTable).Index("email_UNIQUE").Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_logins`
                ADD UNIQUE KEY `email_UNIQUE` (`email`);
            ");
            }
        }
    }
}
