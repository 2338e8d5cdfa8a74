/*
 * Adds a nullable unsubscribed_at column to UserContacts, typed as DateTime but stored in a TEXT
 * column, and drops it again on rollback.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260727120000_UserContactUnsubscribedAt")]
    public class UserContactUnsubscribedAt : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, rows that existed before the upgrade get null here
            // and need no default value.
            migrationBuilder.AddColumn<DateTime>("unsubscribed_at", "UserContacts", "TEXT", nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn("unsubscribed_at", "UserContacts");
        }
    }
}
