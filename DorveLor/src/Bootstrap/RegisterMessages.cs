/*
 * Satisfies the IStrategy contract without doing any work: Run ignores its flag and returns an
 * already completed task, and Result is never assigned.
 */
using Torretec.Interfaces.Strategy;
using System.Threading.Tasks;
using Repository;
using Torretec.Common.PushNotifications;
using FreshTinyIoC;
using Acr.UserDialogs;


namespace DorveLor.Bootstrap
{
    public class RegisterMessages:IStrategy
    {
        #region IStrategy Implementation
        public object Parameter { get; set; }
        public object Result { get; private set; }
		public Task Run(bool backgroundInit = false)
		{
			return Task.FromResult(true);
		}
        #endregion
    }
}
