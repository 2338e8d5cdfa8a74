/*
 * Adds a nullable PhotoUrl text column to Users; Down removes it with raw SQL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260818200000_UserPhotoUrl")]
    public class UserPhotoUrl : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so every existing user starts with NULL.
            migrationBuilder.AddColumn<string>(
                name: "PhotoUrl",
                table: "Users",
                type: "TEXT",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored URLs are lost when this runs.
            migrationBuilder.Sql("ALTER TABLE \"Users\" DROP COLUMN \"PhotoUrl\";");
        }
    }
}
