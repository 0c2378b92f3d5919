using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DorveLor.Core.Controls.Models;
using FreshTinyIoC;
using Newtonsoft.Json.Linq;
using Torretec.Common;
using Torretec.Common.Models.Interfaces;
using Xunit;

namespace DorveLor.Tests
{
    // The account's jobs: registration, the forced password change, and the sign-out when the stored password
    // is refused. Each signs in as a user of its own, so each runs the launcher as a child process on fresh data.
    public class AccountTests
    {
        static async Task Type(Launcher app, string field, string text) => await app.Do($"type \"{field}\" {text}");

        // Sign Up refuses a password with a character three times in a row and a confirmation that doesn't match
        // (its message under Confirm Password), then registers with a strong one and signs the new user in.
        [Fact]
        public async Task RegistrationRefusesAWeakPasswordAndSignsUpWithAStrongOne()
        {
            using var app = new Launcher();
            Assert.Contains("title: Sign in", await app.Reply());
            await app.Do("tap \"Sign Up\"");
            await Type(app, "Email *", $"reg{Guid.NewGuid():N}@clinic.test");
            await Type(app, "First Name *", "Ayanda");
            await Type(app, "Last Name *", "Zulu");
            await Type(app, "Voucher Code *", "V123");
            await Type(app, "Password *", "Strong111Pass");
            await Type(app, "Confirm Password *", "Strong111Pass");
            Assert.Contains("characters repeated more than three (3) times", await app.Do("tap \"Sign Up\""));

            await Type(app, "Password *", "Bt4-Lp9q!");
            await Type(app, "Confirm Password *", "Bt4-Lp9q?");
            Assert.Contains("[entry] Confirm Password *: *********\n  Passwords do not match", await app.Do("tap \"Sign Up\""));
            await Type(app, "Confirm Password *", "Bt4-Lp9q!");
            await app.Do("tap \"Sign Up\"");
            await app.Until("title: Home", 120);
        }

        // A user whose password must change gets the Update password view; a new password holding her first name is
        // refused, a valid one is posted and she is signed in with it.
        [Fact]
        public async Task ForcedPasswordChangeRefusesTheUsersNameAndSignsInWithTheNewOne()
        {
            using var app = new Launcher();
            await app.SignIn("lerato@clinic.test", "Temporary1!");
            await app.Until("[button] Update Password");
            await Type(app, "New Password", "Lerato7Kq!");
            await Type(app, "Confirm Password", "Lerato7Kq!");
            await app.Do("tap \"Update Password\"");
            await app.Until("not allowed to contain the user’s first name");

            await Type(app, "New Password", "Kx7mQ2wz!");
            await Type(app, "Confirm Password", "Kx7mQ2wz!");
            await app.Do("tap \"Update Password\"");
            await app.Until("title: Home", 120);
        }

        // Signed in, the user's password is reset on the server (its refresh tokens end with it); once the stored
        // access token has expired, the next API call's refresh is refused with invalid_username_or_password and the
        // app signs out: the sign-in page, and no stored credentials.
        [Fact]
        public async Task RefusedPasswordAtTokenRefreshSignsOut()
        {
            var user = $"out{Guid.NewGuid():N}@clinic.test";
            using var http = new HttpClient();
            var token = JObject.Parse(await (await http.PostAsync(TestSetup.Server + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials", ["client_id"] = "<client-id>", ["client_secret"] = "<client-secret>",
            }))).Content.ReadAsStringAsync());
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            var register = new JObject { ["Username"] = user, ["Email"] = user, ["FirstName"] = "Musa", ["LastName"] = "Khumalo", ["Password"] = "Kx7mQ2wz!", ["ConfirmPassword"] = "Kx7mQ2wz!" };
            (await http.PostAsync(TestSetup.Server + "/api/patient/register/60", new StringContent(register.ToString(), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();

            string data;
            using (var app = new Launcher())
            {
                data = app.Data;
                await app.SignIn(user, "Kx7mQ2wz!");
                await app.Until("title: Home", 120);
            }
            (await http.PostAsync(TestSetup.Server + "/api/user/forgotPasswordPost", new StringContent(new JObject { ["Username"] = user }.ToString(), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            var file = Path.Combine(data, "securestorage.json");
            var store = JObject.Parse(File.ReadAllText(file));
            var account = store.Properties().Single();
            var accounts = JArray.Parse((string)account.Value);
            accounts[0]["Properties"]["TokenExpires"] = "";
            account.Value = accounts.ToString();
            File.WriteAllText(file, store.ToString());

            // The start's own sync may already call the API; else Resync Metadata's downloads do, after the reload.
            using (var again = new Launcher(data))
            {
                await again.Reply();
                await again.Do("tap Settings");
                await again.Do("tap \"Resync Metadata\"");
                await again.Do("answer Confirm");
                var screen = "";
                for (var end = DateTime.Now.AddSeconds(120); DateTime.Now < end && !screen.Contains("title: Sign in"); await Task.Delay(500))
                    screen = await again.Do(screen.Contains("Reload app recommended") ? "answer Reload" : "screen");
                Assert.Contains("[entry] Password: ", screen);
            }
            Assert.Equal("[]", (string)JObject.Parse(File.ReadAllText(file)).Properties().Single().Value);
        }

        // The password rule's checks on DefaultPatterns, in their order: complexity, repeat, sequence, restricted words.
        [Theory]
        [InlineData("Strong1Pass", null)]
        [InlineData("strong1pass", "Passwords are required to be complex.")]
        [InlineData("Strong1Paaass", "characters repeated more than three (3) times")]
        [InlineData("Strong321Pass", "3 numbers in sequence")]
        [InlineData("MyPassword1", "restricted words")]
        public void PasswordRuleRefusesEachWeakPasswordWithItsMessage(string password, string message)
        {
            FreshTinyIoCContainer.Current.Register<IPatternValidator>(new PatternValidator());
            var rule = new PasswordValidation<string>();
            Assert.Equal(message == null, rule.Check(password));
            if (message != null) Assert.Contains(message, rule.ValidationMessage);
        }
    }
}
