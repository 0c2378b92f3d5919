/*
 * Declares online and offline events for patients and for practitioners, with four parameterless
 * Invoke methods named after them. Handlers receive an untyped object argument.
 */
using System;

namespace DorveLor.Core.Providers.Interfaces
{
    public interface IPatientPractitionerConnectivity
    {
        event EventHandler<object> OnPatientOnline;
        event EventHandler<object> OnPatientOffline;
        event EventHandler<object> OnPractitionerOnline;
        event EventHandler<object> OnPractitionerOffline;
        void InvokePatientOffline();
        void InvokePatientOnline();
        void InvokePractitionerOffline();
        void InvokePractitionerOnline();
    }
}
