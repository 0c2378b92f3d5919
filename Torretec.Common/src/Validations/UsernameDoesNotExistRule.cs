/*
 * Checks a username by calling the usernameAvailable endpoint synchronously through an
 * IWebApiComms resolved from the container; a null value fails.
 */
using FreshMvvm;
using Torretec.Interfaces;
using System;
using System.Threading.Tasks;

namespace Torretec.Common.Validations
{
    public class UsernameDoesNotExistRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            if (value == null) return false;
            var username = value as string;

            var _api= FreshMvvm.FreshIOC.Container.Resolve<IWebApiComms>();
            // The async lambda makes StartNew return a nested task. The first Result waits for the
            // outer task and the second for GetAsync, and the response's Success flag becomes the
            // rule's result.
            var exists = Task.Factory.StartNew(async () =>
            {
                return await _api.GetAsync<bool>("api/user/usernameAvailable?" + username.Trim(), "");
            }).Result.Result.Success;
            return exists;
        }
    }


}
