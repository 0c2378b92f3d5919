using System;
using System.Linq;
using System.Threading.Tasks;
using FreshTinyIoC;
using SQLite;
using Torretec.Common;
using Torretec.Common.Models;
using Torretec.Common.Repo;
using Torretec.Interfaces;
using Xunit;

namespace DorveLor.Tests
{
    /// <summary>
    /// Sign-in (B1) against stubs/Server, through the calls SignInPageModel.LoginAsync makes, in its order.
    /// </summary>
    public class SignInTests : IAsyncLifetime
    {
        static readonly Guid PractitionerId = Guid.Parse("5b0c6c1e-3f1a-4d8e-9a51-1d2f7e0a9c01");
        SQLiteAsyncConnection _db;
        CredentialService _cred;

        public async Task InitializeAsync()
        {
            // As SetupIdentityConfiguration sets it, pointed at the local server.
            TokenClientService.Configuration = new IdentityConfiguration
            {
                Authority = TestSetup.Server,
                ClientId = "<client-id>",
                ClientSecret = "<client-secret>",
                ServicesApi = TestSetup.Server + "/"
            };
            _db = new SQLiteAsyncConnection(TestSetup.TempFile("signin.db3"));
            await _db.CreateTableAsync<User>();
            // CredentialService takes the repository from the container when it is made (as SetupContainer registers it).
            FreshTinyIoCContainer.Current.Register<IRepoService<SQLiteAsyncConnection>>(new RepoService(_db));
            _cred = new CredentialService { AccountName = "tests-" + Guid.NewGuid(), UseUserTable = true };
            FreshTinyIoCContainer.Current.Unregister<IRepoService<SQLiteAsyncConnection>>();
        }

        public Task DisposeAsync() => _db.CloseAsync();

        // LoginAsync's steps: the password grant, then any stored login is replaced by the new one.
        async Task<bool> Login(string username, string password)
        {
            var token = await TokenClientService.RequestResourceOwnerPasswordTokenAsync(username, password);
            if (token == null || token.IsError)
                return false;
            if (await _cred.DoCredentialsExist())
                await _cred.DeleteCredentials();
            await _cred.SaveCredentials(username, password, token.AccessToken, token.RefreshToken);
            return true;
        }

        [Fact]
        public async Task SeedUserSignsInAndCredentialsAreStored()
        {
            Assert.True(await Login("practitioner@clinic.test", "Practitioner1!"));

            Assert.True(await _cred.DoCredentialsExist());
            Assert.Equal(PractitionerId, _cred.UserId);
            Assert.Equal("practitioner@clinic.test", _cred.UserName);
            Assert.True(_cred.TokenExpires > DateTime.UtcNow);
            var user = await _db.Table<User>().FirstAsync();
            Assert.Equal((PractitionerId, "practitioner@clinic.test"), (user.Id, user.Username));
        }

        [Fact]
        public async Task WrongPasswordFailsAndStoresNothing()
        {
            Assert.False(await Login("practitioner@clinic.test", "wrong-Password1"));

            Assert.False(await _cred.DoCredentialsExist());
            Assert.Null(_cred.UserName);
            Assert.Equal(0, await _db.Table<User>().CountAsync());
        }

        // B7: every API call refreshes an expiring token with the stored refresh token.
        [Fact]
        public async Task StoredRefreshTokenGetsANewTokenAndAForeignOneIsRefused()
        {
            Assert.True(await Login("patient@clinic.test", "Patient1!"));

            var refreshed = await TokenClientService.RefreshTokenAsync(_cred.RefreshToken);
            Assert.False(refreshed.IsError);
            await _cred.SaveAccessToken(_cred.UserName, refreshed.AccessToken, refreshed.RefreshToken);
            Assert.Equal(Guid.Parse("8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02"), _cred.UserId);
            Assert.Equal(refreshed.AccessToken, _cred.AccessToken);

            var refused = await TokenClientService.RefreshTokenAsync("not-a-refresh-token");
            Assert.True(refused == null || refused.IsError);
        }
    }

    // Forgot password, from the sign-in screen of a fresh install: a known user (one no other test signs in as, since
    // the reset replaces their password) is told a temporary password was sent and goes back to sign-in; an unknown
    // one is refused. Signed in with the temporary password (from the server's log), he changes it and
    // reaches Home.
    public class ForgotPasswordTests
    {
        [Fact]
        public async Task KnownUserGetsATemporaryPasswordAndAnUnknownOneIsRefused()
        {
            using var app = new Launcher();
            Assert.Contains("title: Sign in", await app.Reply());
            await app.Do("tap \"Forgot password?\"");
            await app.Do("type Username nobody@clinic.test");
            Assert.Contains("[toast] Password reset failed.", await app.Do("tap Send"));
            await app.Do("type Username thabo@clinic.test");
            Assert.Contains("[dialog] : Your password has been reset and a temporary password has been sent to you. (Ok)", await app.Do("tap Send"));
            Assert.Contains("[button] Login", await app.Do("answer Ok"));

            var log = System.IO.File.ReadAllLines(System.IO.Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Server/var/run/server.log"));
            await app.Do("type Username thabo@clinic.test");
            await app.Do("type Password " + log.Last(l => l.StartsWith("Temporary password for thabo@clinic.test: ")).Split(' ').Last());
            await app.Do("tap Login");
            await app.Until("[button] Update Password");
            await app.Do("type \"New Password\" Mq8vT3rz!");
            await app.Do("type \"Confirm Password\" Mq8vT3rz!");
            await app.Do("tap \"Update Password\"");
            await app.Until("title: Home", 120);
        }
    }
}
