/*
 * Starts and stops one background registration with a message broker and push notifications. Start
 * builds a RegisterMessageBrokerAndFCM with the broker host, port 5672 and the caller's identity.
 * It stores the instance in the shared static pull field, then runs Execute on a thread-pool task.
 * Stop runs Stop on whichever instance that field holds. Faults from either task are only written
 * to the console, so callers never see them.
 */
using Torretec.Common.Helpers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using System;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Torretec.Common.PushNotifications
{
    public static class MessageBrokerImplementation
    {
        public static string BrokerLocation = "203.0.113.10";
        /// <summary>
        /// Holds the instance from the latest Start; a later Start overwrites it, and Stop acts
        /// only on the one stored here.
        /// </summary>
        public static RegisterMessageBrokerAndFCM pull;
        public static void Start(string username, string deviceId, string appName, int projectId, bool registerFCM = true, string firebaseServerKey = "", bool useWso2 = true)
        {
            var current = new RegisterMessageBrokerAndFCM(false, appName);
            current.SetProperties(BrokerLocation, 5672, "admin", "BROKER_PASSWORD", username, deviceId, projectId, firebaseServerKey);
            // Stored before Execute is queued, so a Stop called right after Start can reach this
            // instance while Execute may still be running.
            pull = current;
            try
            {
                Task.Factory.StartNew(() =>
                {
                    current.Execute(registerFCM, useWso2);
                }).ContinueWith(tsk =>
                {
                    try
                    {
                        // Returning true for every inner exception marks them all as handled, so
                        // nothing is rethrown from this continuation.
                        tsk.Exception.Flatten().Handle(ex =>
                        {
                            Console.WriteLine("FCM Implementation Error:" + ex.Message);
                            return true;
                        });
                    }
                    catch
                    {
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch { }
        }
        public static void Stop()
        {
            try
            {
                var current = pull;
                // Returns quietly when Start has never been called.
                if (current == null) return;
                Task.Factory.StartNew(() =>
                {
                    current.Stop();
                }).ContinueWith(tsk =>
                {
                    try
                    {
                        tsk.Exception.Flatten().Handle(ex =>
                        {
                            Console.WriteLine("FCM Implementation Error:" + ex.Message);
                            return true;
                        });
                    }
                    catch
                    {
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch { }
        }
    }
}
