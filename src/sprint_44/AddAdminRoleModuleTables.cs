/*
 * Creates four MySQL tables for an admin permission model: modules, roles, per-role privilege
 * flags on each module, and assignments of roles to dashboard users. Up creates the two parent
 * tables before the two tables whose foreign keys point at them, and Down drops them in the
 * reverse order. Each table has the same audit columns. In these columns the database fills
 * created_on and refreshes modified_on, and an indexed status flag defaults to 1. Later migrations
 * in this document add a can_delete flag to the privileges table and drop the user-role unique
 * key.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order. This one (260512141513)
    /// therefore runs before AddCanDeleteToAdminRolePrivileges (260522100000), which alters a table
    /// created here.
    /// </summary>
    [Migration(260512141513, TransactionBehavior.Default)]
    public class AddAdminRoleModuleTables : Migration
    {
        /// <summary>
        /// The statement order matters. admin_role_privileges needs admin_roles and admin_modules
        /// to exist, and admin_user_roles needs admin_roles and dashboard_users, or MySQL rejects
        /// the foreign key definitions. The child tables use ON DELETE CASCADE, so deleting a role
        /// later also removes its privilege rows and user assignments. MySQL commits each CREATE
        /// TABLE implicitly, so a failure part-way leaves the earlier tables in place despite the
        /// migration transaction.
        /// </summary>
        public override void Up()
        {
            // -------------------------------------------------------
            // TABLE 1 — admin_modules
            // -------------------------------------------------------
            Execute.Sql(@"
        CREATE TABLE `admin_modules` (
            `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
            `module_name` VARCHAR(50) NOT NULL,
            `description` TEXT NULL,
            `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
            `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP 
                ON UPDATE CURRENT_TIMESTAMP,
            `created_by` INT NOT NULL,
            `modified_by` INT NOT NULL,
            `status` TINYINT(1) NOT NULL DEFAULT 1,

            PRIMARY KEY (`id`),

            INDEX `idx_admin_modules_created_on` (`created_on`),
            INDEX `idx_admin_modules_modified_on` (`modified_on`),
            INDEX `idx_admin_modules_status` (`status`)
        );
        ");

            // -------------------------------------------------------
            // TABLE 2 — admin_roles
            // -------------------------------------------------------
            Execute.Sql(@"
        CREATE TABLE `admin_roles` (
            `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
            `role_name` VARCHAR(50) NOT NULL,
            `description` TEXT NULL,
            `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
            `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP 
                ON UPDATE CURRENT_TIMESTAMP,
            `created_by` INT NOT NULL,
            `modified_by` INT NOT NULL,
            `status` TINYINT(1) NOT NULL DEFAULT 1,

            PRIMARY KEY (`id`),

            INDEX `idx_admin_roles_created_on` (`created_on`),
            INDEX `idx_admin_roles_modified_on` (`modified_on`),
            INDEX `idx_admin_roles_status` (`status`)
        );
        ");

            // -------------------------------------------------------
            // TABLE 3 — admin_role_privileges
            // -------------------------------------------------------
            Execute.Sql(@"
        CREATE TABLE `admin_role_privileges` (
            `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
            `role_id` INT UNSIGNED NOT NULL,
            `module_id` INT UNSIGNED NOT NULL,

            `can_read` TINYINT(1) NOT NULL DEFAULT 0,
            `can_create` TINYINT(1) NOT NULL DEFAULT 0,
            `can_update` TINYINT(1) NOT NULL DEFAULT 0,

            `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
            `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP 
                ON UPDATE CURRENT_TIMESTAMP,

            `created_by` INT NOT NULL,
            `modified_by` INT NOT NULL,

            `status` TINYINT(1) NOT NULL DEFAULT 1,

            PRIMARY KEY (`id`),

            CONSTRAINT `fk_admin_role_privileges_role_id`
                FOREIGN KEY (`role_id`)
                REFERENCES `admin_roles`(`id`)
                ON DELETE CASCADE
                ON UPDATE CASCADE,

            CONSTRAINT `fk_admin_role_privileges_module_id`
                FOREIGN KEY (`module_id`)
                REFERENCES `admin_modules`(`id`)
                ON DELETE CASCADE
                ON UPDATE CASCADE,

            INDEX `idx_admin_role_privileges_role_id` (`role_id`),
            INDEX `idx_admin_role_privileges_module_id` (`module_id`),
            INDEX `idx_admin_role_privileges_created_on` (`created_on`),
            INDEX `idx_admin_role_privileges_modified_on` (`modified_on`),
            INDEX `idx_admin_role_privileges_status` (`status`)
        );
        ");

            // -------------------------------------------------------
            // TABLE 4 — admin_user_roles
            // -------------------------------------------------------
            Execute.Sql(@"
        CREATE TABLE `admin_user_roles` (
            `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
            `user_id` INT NOT NULL,
            `role_id` INT UNSIGNED NOT NULL,

            `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
            `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP 
                ON UPDATE CURRENT_TIMESTAMP,

            `created_by` INT NOT NULL,
            `modified_by` INT NOT NULL,

            `status` TINYINT(1) NOT NULL DEFAULT 1,

            PRIMARY KEY (`id`),

            CONSTRAINT `fk_admin_user_roles_user_id`
                FOREIGN KEY (`user_id`)
                REFERENCES `dashboard_users`(`user_id`)
                ON DELETE CASCADE
                ON UPDATE CASCADE,

            CONSTRAINT `fk_admin_user_roles_role_id`
                FOREIGN KEY (`role_id`)
                REFERENCES `admin_roles`(`id`)
                ON DELETE CASCADE
                ON UPDATE CASCADE,

            UNIQUE KEY `uk_admin_user_roles_user_role`
                (`user_id`, `role_id`),

            INDEX `idx_admin_user_roles_user_id` (`user_id`),
            INDEX `idx_admin_user_roles_role_id` (`role_id`),
            INDEX `idx_admin_user_roles_created_on` (`created_on`),
            INDEX `idx_admin_user_roles_modified_on` (`modified_on`),
            INDEX `idx_admin_user_roles_status` (`status`)
        );
        ");
        }

        /// <summary>
        /// Drops child tables first, because MySQL refuses to drop admin_roles or admin_modules
        /// while another table still references them. IF EXISTS lets Down finish when some tables
        /// are already gone.
        /// </summary>
        public override void Down()
        {
            // Removed first because it references both admin_roles and dashboard_users; its unique
            // key on (user_id, role_id) goes with it.
            Execute.Sql(@"DROP TABLE IF EXISTS `admin_user_roles`;");
            // References admin_roles and admin_modules, so it must go before either parent.
            Execute.Sql(@"DROP TABLE IF EXISTS `admin_role_privileges`;");
            // With both child tables gone, neither parent is referenced any more, so the two can
            // be dropped in either order.
            Execute.Sql(@"DROP TABLE IF EXISTS `admin_roles`;");
            Execute.Sql(@"DROP TABLE IF EXISTS `admin_modules`;");
        }
    }
}
