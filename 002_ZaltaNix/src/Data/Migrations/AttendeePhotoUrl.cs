/*
 * Adds an optional text column, PhotoUrl, to the Attendees table on upgrade and removes it again
 * on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260727140000_AttendeePhotoUrl")]
    public class AttendeePhotoUrl : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>("PhotoUrl", "Attendees", "TEXT", nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn("PhotoUrl", "Attendees");
        }
    }
}
