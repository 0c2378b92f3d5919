/*
 * Plain data carriers for account flows: a login outcome, a profile's email and names, a
 * password-change form, a registration setting and a created record's identifier. Only LoginResult
 * has a constructor; the others are filled through public setters.
 */
using System;

namespace DorveLor.Core.PageModels
{
    public class LoginResult
    {
        /// <summary>
        /// Because firstTimeLogin defaults to false, new LoginResult(true) means a successful login
        /// that is not a first login.
        /// </summary>
        public LoginResult(bool loginSuccess, bool firstTimeLogin = false)
        {
            LoginSuccess = loginSuccess;
            FirstTimeLogin = firstTimeLogin;
        }
        public bool LoginSuccess { get; set; }
        public bool FirstTimeLogin { get; set; }
    }

    public class UserProfileDTO
    {
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
    }
	public class ChangePasswordModel
	{
		public string OldPassword { get; set; }
		public string NewPassword { get; set; }
		public string ConfirmPassword { get; set; }
	}
	public class RegisterConfig
    {
        public bool SkipSignInAfterRegister { get; set; }
    }
    public class CreateResult
    {
        public Guid Id { get; set; }
    }
}
