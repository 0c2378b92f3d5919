/*
 * Checks the app's local SQLite storage: a database opened with a key is written and read through
 * RepoService with its child rows, as the download sync stores facilities. The first test stores a
 * facility with two projects and reads them back linked to it. It then checks the raw file has no
 * plain SQLite header and does not hold the facility's name, and reopens it with the right key and
 * then a wrong one. The second test stores a facility again with one project fewer and expects
 * only the kept project to be read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using SQLite;
using Torretec.Common.Repo;
using Xunit;

namespace DorveLor.Tests
{
    /// <summary>
    /// The local database: opened with a key as SetupContainer opens it, written and read
    /// through RepoService / RetrySQLiteAsyncConnection with children, as the download sync stores facilities.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// The third argument stores DateTime values as ticks; the fourth is the encryption key.
        /// FullMutex serialises access and Create makes the file if it is missing.
        /// </summary>
        static SQLiteAsyncConnection Open(string path, string key) =>
            new SQLiteAsyncConnection(new SQLiteConnectionString(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.Create, true, key));

        [Fact]
        public async Task FacilityWithProjectsIsStoredEncryptedAndReadBackOnlyWithItsKey()
        {
            var path = TestSetup.TempFile("sc_sec.db3");
            var db = Open(path, "right-key");
            await db.CreateTablesAsync<Facility, FacilityProject>();
            var repo = new RepoService(db);
            var facility = new Facility
            {
                Id = Guid.NewGuid(), Name = "Northside Clinic",
                FacilityProjects = new List<FacilityProject>
                {
                    new FacilityProject { Id = Guid.NewGuid(), ProjectId = Guid.NewGuid() },
                    new FacilityProject { Id = Guid.NewGuid(), ProjectId = Guid.NewGuid() },
                },
                ServerCreated = true,
            };

            // With recursive true the projects are written too, each given the facility's Id as
            // its FacilityId, as checked below.
            await repo.Database.InsertOrReplaceWithChildrenAsync(facility, true);
            var loaded = await repo.Database.GetWithChildrenAsync<Facility>(facility.Id);

            Assert.Equal("Northside Clinic", loaded.Name);
            // Both sides are ordered because the order children come back in is not assumed.
            Assert.Equal(facility.FacilityProjects.Select(o => o.ProjectId).OrderBy(o => o), loaded.FacilityProjects.Select(o => o.ProjectId).OrderBy(o => o));
            Assert.All(loaded.FacilityProjects, o => Assert.Equal(facility.Id, o.FacilityId));

            // Closed before the raw bytes are read, so the file holds everything written.
            await db.CloseAsync();

            var bytes = File.ReadAllBytes(path);
            // An unencrypted SQLite file begins with this 15-character header.
            Assert.False(Encoding.ASCII.GetString(bytes, 0, 15) == "SQLite format 3");
            Assert.DoesNotContain("Northside", Encoding.ASCII.GetString(bytes));

            var again = Open(path, "right-key");
            Assert.Equal("Northside Clinic", (await again.GetAsync<Facility>(facility.Id)).Name);
            await again.CloseAsync();

            await Assert.ThrowsAsync<SQLiteException>(async () =>
            {
                // A wrong key does not fail on open; the first query is what throws, and finally
                // closes the connection either way.
                var wrong = Open(path, "wrong-key");
                try { await wrong.Table<Facility>().CountAsync(); }
                finally { await wrong.CloseAsync(); }
            });
        }

        // A download stores the server's facility again with its current projects: one dropped there
        // must no longer be read as the facility's.
        [Fact]
        public async Task StoringAgainWithAProjectFewerUnlinksTheDroppedOne()
        {
            var db = Open(TestSetup.TempFile("sc_sec.db3"), "right-key");
            await db.CreateTablesAsync<Facility, FacilityProject>();
            var repo = new RepoService(db);
            var kept = new FacilityProject { Id = Guid.NewGuid(), ProjectId = Guid.NewGuid() };
            // The first project has no ProjectId; only the kept one's Id is compared below.
            var facility = new Facility { Id = Guid.NewGuid(), FacilityProjects = new List<FacilityProject> { new FacilityProject { Id = Guid.NewGuid() }, kept } };
            await repo.Database.InsertOrReplaceWithChildrenAsync(facility, true);

            facility.FacilityProjects = new List<FacilityProject> { kept };
            // Stored again with only the kept project; Single fails if the dropped one is still
            // read as the facility's.
            await repo.Database.InsertOrReplaceWithChildrenAsync(facility, true);

            var loaded = await repo.Database.GetWithChildrenAsync<Facility>(facility.Id);
            await db.CloseAsync();
            Assert.Equal(kept.Id, Assert.Single(loaded.FacilityProjects).Id);
        }
    }
}
